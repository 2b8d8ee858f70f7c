/*
 * Builds and tears down the materials/style editor window: it finds child controls by numeric ID,
 * wires their input and drag events, fills the material category list from XML, and hooks drag
 * handling on the 3D scene window. StartupInit must run before the handlers are used, since it
 * fills the arrays and fields they read; Dispose reverses the hookups, resets the startup flags
 * and flushes the pattern cache. Drags onto the scene flow through OnSceneWindowDragOver into
 * SetHoverObject, which picks a designable CAS part, build item or object under the cursor into
 * mHoverObject. OnSceneWindowDragDrop then applies a preset or starts a transfer on it, and
 * OnDragEnd resets the drag state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using Sims3.Metadata;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
namespace Sims3.UI.CAS
{
    public partial class CASCompositorController : Window
    {
        /// <summary>
        /// Looks up every control it needs by ID and subscribes its handlers. A control missing
        /// from the layout leaves its field null, and any line that then subscribes to it throws.
        /// </summary>
        public void StartupInit()
        {
            // Flag to indicate that this function has been called
            mbStartupInited = true;

            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
            mMaterialsBinWindow = GetChildByID(0x12000, false);
            // Stores the bin's starting position so later code can move the bin and put it back.
            mSavedBinPosition = mMaterialsBinWindow.Position;
            mMaterialsSkewerWindow = GetChildByID(0x13000, false) as Window;
            mTransferDialogWindow = GetChildByID(0x14000, false) as Window;
            mPresetWindow = GetChildByID(0x15000, false);
            mBadPresetHelperPointer = GetChildByID(0x16000, true) as WindowPointer;
            mBadPresetMask = GetChildByID(0x16001, true);
            mMaterialsWindowGrid = mMaterialsBinWindow.GetChildByID(0x12001, true) as ItemGrid;
            mMaterialsWindowGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(MaterialsWindowGridItemClicked);
            Grid internalGrid = mMaterialsWindowGrid.InternalGrid;
            // DragEnter goes to the same handler as DragOver, so a drag is judged when it first
            // arrives as well as while it moves. The same pairing is used for every drop target
            // below.
            internalGrid.DragDrop += new UIEventHandler<UIDragEventArgs>(OnMaterialsWindowGridDragDrop);
            internalGrid.DragOver += new UIEventHandler<UIDragEventArgs>(OnMaterialsWindowGridDragOver);
            internalGrid.DragEnter += new UIEventHandler<UIDragEventArgs>(OnMaterialsWindowGridDragOver);
            mMaterialsBinBackground = mMaterialsBinWindow.GetChildByID(0x12011, true);
            mMaterialsColorPicker = mMaterialsBinWindow.GetChildByID(0x1200b, true) as ColorPicker;
            // The picker starts on the sSwatch1 colour with no second argument, and its own text
            // is hidden because the hex and RGB edit boxes below show the numbers.
            mMaterialsColorPicker.Init(sSwatch1, null);
            mMaterialsColorPicker.TextVisible = false;
            mMaterialsColorPicker.ColorChanged += new ColorPicker.ColorChangedHandler(OnColorChanged);
            mMaterialsColorPicker.ColorFinalized += new ColorPicker.ColorChangeFinalized(OnColorFinalized);
            mMaterialsColorNumberWindow = mMaterialsBinWindow.GetChildByID(0x12005, true);
            mFilterButton = mMaterialsBinWindow.GetChildByID(0x12009, true) as Button;
            mFilterButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFilterButtonClick);
            mMaterialsShareButton = mMaterialsBinWindow.GetChildByID(0x12003, true) as Button;
            mMaterialsShareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShareButtonClick);
            mMaterialsTrashButton = mMaterialsBinWindow.GetChildByID(0x12002, true) as Button;
            mMaterialsTrashButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTrashButtonClick);
            mMaterialsSaveButton = mMaterialsBinWindow.GetChildByID(0x12014, true) as Button;
            mMaterialsSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSaveButtonClick);
            mMaterialsFavoriteButton = mMaterialsBinWindow.GetChildByID(0x120010, true) as Button;
            mMaterialsFavoriteButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFavoriteButtonClick);
            mMaterialsNoContentText = mMaterialsBinWindow.GetChildByID(0x12008, true) as Text;
            mMaterialsColorHex = mMaterialsBinWindow.GetChildByID(0x12018, true) as TextEdit;
            // The hex box gets its own validate, accept and focus-lost handlers, while the red,
            // green and blue boxes share one set. All four share OnColorTab.
            mMaterialsColorHex.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnColorHexEditValidate);
            mMaterialsColorHex.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnColorHexEditAccepted);
            mMaterialsColorHex.TextEditTab += new UIEventHandler<UIEventArgs>(OnColorTab);
            mMaterialsColorHex.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnColorHexEditFocusLost);
            mMaterialsColorRed = mMaterialsBinWindow.GetChildByID(0x12019, true) as TextEdit;
            mMaterialsColorRed.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnColorEditValidate);
            mMaterialsColorRed.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnColorEditAccepted);
            mMaterialsColorRed.TextEditTab += new UIEventHandler<UIEventArgs>(OnColorTab);
            mMaterialsColorRed.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnColorEditFocusLost);
            mMaterialsColorGreen = mMaterialsBinWindow.GetChildByID(0x1201a, true) as TextEdit;
            mMaterialsColorGreen.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnColorEditValidate);
            mMaterialsColorGreen.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnColorEditAccepted);
            mMaterialsColorGreen.TextEditTab += new UIEventHandler<UIEventArgs>(OnColorTab);
            mMaterialsColorGreen.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnColorEditFocusLost);
            mMaterialsColorBlue = mMaterialsBinWindow.GetChildByID(0x1201b, true) as TextEdit;
            mMaterialsColorBlue.TextValidate += new UIEventHandler<UITextValidateEventArgs>(OnColorEditValidate);
            mMaterialsColorBlue.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnColorEditAccepted);
            mMaterialsColorBlue.TextEditTab += new UIEventHandler<UIEventArgs>(OnColorTab);
            mMaterialsColorBlue.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnColorEditFocusLost);
            mMaterialComboBox = mMaterialsBinWindow.GetChildByID(0x12004, true) as ComboBox;
            // Shared compositors are set up before the category list is read, and that setup runs
            // even if the XML below is missing.
            CompositorUtil.InitSharedCompositors();
            XmlDocument xmlDoc = Simulator.LoadXML("MaterialCategories");
            // With no MaterialCategories XML the method returns here. Nothing below is wired,
            // including the tab, skewer, preset and transfer controls, the undo queue and the tick
            // handler, and mbStartupCompleted stays false.
            if (xmlDoc == null)
            {
                return;
            }
            XmlElement element = xmlDoc.GetElementsByTagName("MaterialCategories")[0] as XmlElement;
            XmlNodeList nodeList = element.GetElementsByTagName("Category");
            // Each Category element adds one combo entry: the localized caption is shown and the
            // raw type attribute is stored as the entry's tag. A missing type or localizedName
            // attribute makes GetNamedItem return null, so .Value throws.
            foreach (XmlElement element2 in nodeList)
            {
                string typeId = element2.Attributes.GetNamedItem("type").Value;
                string localizedKey = element2.Attributes.GetNamedItem("localizedName").Value;
                mMaterialComboBox.ValueList.Add(localizationModel.LocalizeString(localizedKey, new object[0]), typeId);
            }
            // Favourites is always added last, after the XML categories, and is tagged with
            // kFavoriteFilter instead of a category type.
            mMaterialComboBox.ValueList.Add(localizationModel.LocalizeString("Ui/Caption/CreateAStyle:FavoritesFilterLabel", new object[0]), kFavoriteFilter);
            // The starting filter is the tag of the selected entry: either a category type string
            // or kFavoriteFilter.
            mCurrentFilter = mMaterialComboBox.EntryTags[(int)mMaterialComboBox.CurrentSelection] as string;
            mMaterialsWindowGrid.Visible = true;
            // The selection handler is attached only after the list is filled and mCurrentFilter
            // is set, so filling the list does not call it.
            mMaterialComboBox.SelectionChange += new UIEventHandler<UISelectionChangeEventArgs>(OnMaterialsComboBoxChanged);
            mTab3Button = mMaterialsBinWindow.GetChildByID(0x12006, true) as Button;
            mTab3Button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMaterialsWindowTabClick);
            mTab4Button = mMaterialsBinWindow.GetChildByID(0x12007, true) as Button;
            mTab4Button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMaterialsWindowTabClick);
            // Colour presets show only while the fourth tab is not selected. This sets the
            // starting state to match the tab.
            mMaterialsColorPicker.PresetsVisible = !mTab4Button.Selected;
            Button button = mMaterialsBinWindow.GetChildByID(0x1200f, true) as Button;
            // This third tab-like button shares OnMaterialsWindowTabClick with mTab3Button and
            // mTab4Button. The local button is reused later for the transfer dialog buttons.
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMaterialsWindowTabClick);
            mMaterialsCloseButton = mMaterialsBinWindow.GetChildByID(0x1200a, true) as Button;
            mMaterialsCloseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMaterialsCloseClick);
            mMaterialsCancelButton = mMaterialsBinWindow.GetChildByID(0x12015, true) as Button;
            mMaterialsCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnMaterialsCancelClick);
            mColorsDragButton = mMaterialsBinWindow.GetChildByID(0x1200e, true) as Button;
            mColorsDragButton.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnMaterialsColorDragMouseDown);
            mColorsDragButton.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnMaterialsColorDragMouseUp);
            mColorsDragButton.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnMaterialsColorDragMouseMove);
            // Four multi-colour thumbnails sit at consecutive IDs starting at 0x1400a; i = 3 reads
            // 0x1400d.
            for (uint i = 0; i < 4; i++)
            {
                mMultiColorsThumb[i] = mMaterialsBinWindow.GetChildByID(0x1400a + i, true) as Window;
            }
            mUndoButton = mMaterialsBinWindow.GetChildByID(0x1200c, true) as Button;
            mUndoButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnUndoClick);
            mRedoButton = mMaterialsBinWindow.GetChildByID(0x1200d, true) as Button;
            mRedoButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRedoClick);
            // There are four colour slots. Each uses a popup window at 0x1203a + j, a pointer at
            // 0x1204a + j and a button at 0x1202a + j, so j = 2 uses 0x1203c, 0x1204c and 0x1202c.
            // All four buttons share the same mouse and drag handlers.
            for (uint j = 0; j < 4; j++)
            {
                mColorsPopupWindow[j] = mMaterialsBinWindow.GetChildByID(0x1203a + j, true) as Window;
                mColorsPopupPoint[j] = mMaterialsBinWindow.GetChildByID(0x1204a + j, true) as Window;
                mColorsPopupButton[j] = mMaterialsBinWindow.GetChildByID(0x1202a + j, true) as Button;
                mColorsPopupButton[j].MouseDown += new UIEventHandler<UIMouseEventArgs>(OnMaterialsColorGridMouseDown);
                mColorsPopupButton[j].MouseMove += new UIEventHandler<UIMouseEventArgs>(OnMaterialsColorGridMouseMove);
                mColorsPopupButton[j].MouseUp += new UIEventHandler<UIMouseEventArgs>(OnMaterialsColorGridMouseUp);
                mColorsPopupButton[j].DragDrop += new UIEventHandler<UIDragEventArgs>(OnColorPopupGridDragDrop);
                mColorsPopupButton[j].DragOver += new UIEventHandler<UIDragEventArgs>(OnColorPopupGridDragOver);
                mColorsPopupButton[j].DragEnter += new UIEventHandler<UIDragEventArgs>(OnColorPopupGridDragOver);
            }
            Window materialsColorHover = mMaterialsBinWindow.GetChildByID(0x12040, true) as Window;
            // This hover area accepts drags over the colour section but gets no DragDrop handler,
            // so drops are only handled on the slot buttons and insertion brackets.
            materialsColorHover.DragOver += new UIEventHandler<UIDragEventArgs>(OnMaterialsColorHoverDragOver);
            materialsColorHover.DragEnter += new UIEventHandler<UIDragEventArgs>(OnMaterialsColorHoverDragOver);
            mPresetDragHitButton = GetChildByID(0x13020, true) as Button;
            mPresetDragHitButton.CursorID = 0x05AED101;
            mPresetDragHitButton.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnPresetDragHitMouseDown);
            mPresetDragHitTear = GetChildByID(0x13021, true) as Window;
            // The tear window is optional. Without it the hit button still starts a preset drag on
            // MouseDown, but the move and focus-lost handlers are never attached.
            if (mPresetDragHitTear != null)
            {
                mPresetDragHitButton.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnPresetDragHitMove);
                mPresetDragHitButton.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnPresetDragHitFocusLost);
                mPresetDragHitTear.Visible = false;
            }
            // Each of the four skewer slots gets a pattern window, a line, a collapse icon and a
            // pattern button, with IDs offset by k. Each slot also gets its own empty
            // mMaterialsRedirector list.
            for (uint k = 0; k < 4; k++)
            {
                mMaterialsSkewerPatternWindow[k] = mMaterialsSkewerWindow.GetChildByID(k + 0x1301a, true) as Window;
                mMaterialsSkewerPatternLine[k] = mMaterialsSkewerWindow.GetChildByID(k + 0x1302a, true) as Window;
                mMaterialsSkewerCollapseIcon[k] = mMaterialsSkewerWindow.GetChildByID(k + 0x13006, true) as Button;
                mMaterialsSkewerCollapseIcon[k].Click += new UIEventHandler<UIButtonClickEventArgs>(OnCollapseButtonClick);
                mMaterialsSkewerPatternButton[k] = mMaterialsSkewerWindow.GetChildByID(k + 0x1300a, true) as Button;
                mMaterialsSkewerPatternButton[k].MouseDown += new UIEventHandler<UIMouseEventArgs>(OnMaterialsSkewerGridMouseDown);
                mMaterialsSkewerPatternButton[k].MouseMove += new UIEventHandler<UIMouseEventArgs>(OnMaterialsSkewerGridMouseMove);
                mMaterialsSkewerPatternButton[k].MouseUp += new UIEventHandler<UIMouseEventArgs>(OnMaterialsSkewerGridMouseUp);
                mMaterialsSkewerPatternButton[k].DragDrop += new UIEventHandler<UIDragEventArgs>(OnMaterialsSkewerGridDragDrop);
                mMaterialsSkewerPatternButton[k].DragOver += new UIEventHandler<UIDragEventArgs>(OnMaterialsSkewerGridDragOver);
                mMaterialsSkewerPatternButton[k].DragEnter += new UIEventHandler<UIDragEventArgs>(OnMaterialsSkewerGridDragOver);
                mMaterialsSkewerPatternButton[k].FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnMaterialsSkewerGridFocusLost);
                mMaterialsRedirector[k] = new List<string>();
            }
            mMaterialsSkewerHoverDragOver = mMaterialsSkewerWindow.GetChildByID(0x13030, true) as Window;
            mMaterialsSkewerHoverDragOver.DragOver += new UIEventHandler<UIDragEventArgs>(OnMaterialsSkewerHoverDragOver);
            mMaterialsSkewerHoverDragOver.DragEnter += new UIEventHandler<UIDragEventArgs>(OnMaterialsSkewerHoverDragOver);
            // The image shown in the first slot at load time is kept as mNoMaterialImage. If that
            // slot's drawable is not an ImageDrawable, the field is left as it was.
            ImageDrawable drawable = mMaterialsSkewerPatternWindow[0].Drawable as ImageDrawable;
            if (drawable != null)
            {
                mNoMaterialImage = drawable.Image;
            }
            mTabHolder = GetChildByID(0x12030, true) as Window;
            mMaterialsSkewerCollapseButton = mMaterialsSkewerWindow.GetChildByID(0x13004, true) as Button;
            mMaterialsSkewerCollapseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCollapseButtonClick);
            mMaterialsSkewerCollapseWindow = mMaterialsSkewerWindow.GetChildByID(0x13002, true) as Text;
            // The collapse caption resizes to fit its text, and losing focus on it calls
            // OnCollapseWindowFocusLost.
            mMaterialsSkewerCollapseWindow.AutoSize(true);
            mMaterialsSkewerCollapseWindow.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnCollapseWindowFocusLost);
            mMaterialsInsertionMarkers = mMaterialsSkewerWindow.GetChildByID(0x13100, true) as Window;
            mColorsInsertionMarkers = GetChildByID(0x13200, true) as Window;
            // Five material insertion brackets, one more than the four skewer slots, use the IDs
            // after the marker container: i = 0 reads 0x13101 and i = 4 reads 0x13105.
            for (uint i = 0; i < 5; i++)
            {
                mMaterialInsertionBrackets[i] = mMaterialsInsertionMarkers.GetChildByID((0x13100 + 1) + i, true) as Window;
                mMaterialInsertionBrackets[i].FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnInsertionMarkFocusAcquired);
                mMaterialInsertionBrackets[i].FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnInsertionMarkFocusLost);
                mMaterialInsertionBrackets[i].DragOver += new UIEventHandler<UIDragEventArgs>(OnMaterialsInsertionMarkDragOver);
                mMaterialInsertionBrackets[i].DragEnter += new UIEventHandler<UIDragEventArgs>(OnMaterialsInsertionMarkDragOver);
                mMaterialInsertionBrackets[i].DragDrop += new UIEventHandler<UIDragEventArgs>(OnMaterialsInsertionMarkDragDrop);
            }
            // The colour brackets mirror the material ones at 0x13201..0x13205 but use the colour
            // drag handlers. Both sets share the focus handlers.
            for (uint i = 0; i < 5; i++)
            {
                mColorInsertionBrackets[i] = mColorsInsertionMarkers.GetChildByID((0x13200 + 1) + i, true) as Window;
                mColorInsertionBrackets[i].FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnInsertionMarkFocusAcquired);
                mColorInsertionBrackets[i].FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnInsertionMarkFocusLost);
                mColorInsertionBrackets[i].DragOver += new UIEventHandler<UIDragEventArgs>(OnColorsInsertionMarkDragOver);
                mColorInsertionBrackets[i].DragEnter += new UIEventHandler<UIDragEventArgs>(OnColorsInsertionMarkDragOver);
                mColorInsertionBrackets[i].DragDrop += new UIEventHandler<UIDragEventArgs>(OnColorsInsertionMarkDragDrop);
            }
            // The four transfer choices sit at 0x14003..0x14006 and all go to
            // OnTransferButtonClick. The dialog text is at 0x14002 + 13, which is 0x1400f.
            for (uint x = 0; x < 4; x++)
            {
                mTransferButtons[x] = GetChildByID((0x14002 + 1) + x, true) as Button;
                mTransferButtons[x].Click += new UIEventHandler<UIButtonClickEventArgs>(OnTransferButtonClick);
            }
            mTransferDialogText = GetChildByID((0x14002 + 13), true) as Text;
            // The reused local button now wires Cancel at 0x14002 and then Confirm at 0x14001 on
            // the transfer dialog.
            button = GetChildByID(0x14002, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelTransfer);
            button = GetChildByID(0x14001, true) as Button;
            button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnConfirmTransfer);
            // The preset panel controls sit at offsets from 0x15001: filter +0, trash +1, share
            // +2, save +3 and grid +4.
            mPresetFilterButton = GetChildByID(0x15001, true) as Button;
            mPresetFilterButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPresetFilterButton);
            mPresetSaveButton = GetChildByID(0x15001 + 0x3, true) as Button;
            mPresetSaveButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnObjectSaveButtonClick);
            mPresetTrashButton = GetChildByID(0x15001 + 0x1, true) as Button;
            mPresetTrashButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnPresetTrashButton);
            mPresetShareButton = GetChildByID(0x15001 + 0x2, true) as Button;
            mPresetShareButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnObjectShareButtonClick);
            mPresetGrid = GetChildByID(0x15001 + 0x4, true) as ItemGrid;
            mPresetGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnPresetGridItemSelected);
            // Scene window hooks are added only if the design mode tool is already active when
            // startup runs; Dispose removes them in either case.
            if (mDesignModeToolActive)
            {
                AddHandlersToSceneWindow();
            }
            base.DragEnd += new UIEventHandler<UIDragEventArgs>(OnDragEnd);
            // Tick and DragEnd are hooked on this window itself, so drag cleanup in OnDragEnd runs
            // however a drag started here ends.
            base.Tick += new UIEventHandler<UIEventArgs>(OnTick);
            // All panels start hidden; the cursors are registered after that.
            ShowAll(false);
            InitCursors();
            // Initialize undoRedo queue
            this.mUndoRedoQueue = new List<CompositorObject>();
            this.mUndoRedoIndex = 0;
            // Subscribes to preset-applied events so a part change can refresh the sim thumbnail.
            // Dispose removes this handler.
            Responder.Instance.CASModel.OnPresetAppliedToPart += new PresetAppliedToPart(OnPresetAppliedToPart);
            // Flag to indicate that we are done with startupinit and initialized everything successfully
            mbStartupCompleted = true;
        }

        /// <summary>
        /// Teardown runs in order: pending clicks and any active drag are stopped first, then event
        /// hooks and cursors are released, then the grid populate task and pattern cache are
        /// cleared, and base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            ClearClickEvent();
            CancelDrag();
            if (Responder.Instance.CASModel != null)
            {
                // A new delegate works for removal because C# delegate equality compares target
                // and method, so it matches the one added in StartupInit.
                Responder.Instance.CASModel.OnPresetAppliedToPart -= new PresetAppliedToPart(OnPresetAppliedToPart);
            }
            World.OnDesignModeFoundPatternEventHandler -= new World.DesignModeFoundPatternEventHandler(OnDesignModeFoundPattern);
            // Every CursorId enum value is deregistered, whether or not that cursor was
            // registered.
            Array CursorArray = Enum.GetValues(typeof(CursorId));
            foreach (CursorId cursor in CursorArray)
            {
                UIManager.DeRegisterWindowCursor((uint)cursor);
            }
            RemoveHandlersFromSceneWindow();
            // Clearing both flags marks the window as no longer initialised, so a later
            // StartupInit starts from a known state.
            mbStartupInited = false;
            mbStartupCompleted = false;
            KillGridPopulateTask();
            Pattern.FlushPatternCache();
            base.Dispose();
        }

        // this function added scene event handlers used for match material mode
        private void AddHandlersToSceneWindow()
        {
            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            if (sceneWindow != null)
            {
                // Adds a permanent "designmode" trigger hook on the scene window and keeps its
                // handle so RemoveHandlersFromSceneWindow can remove the same hook.
                mTriggersHandle = sceneWindow.AddTriggerHook("designmode", TriggerActivationMode.kPermanent, 0);
                // The scene window's trigger and drag events are routed here so drags from this
                // window can land on scene objects.
                sceneWindow.TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
                sceneWindow.DragDrop += new UIEventHandler<UIDragEventArgs>(OnSceneWindowDragDrop);
                sceneWindow.DragOver += new UIEventHandler<UIDragEventArgs>(OnSceneWindowDragOver);
                sceneWindow.DragEnter += new UIEventHandler<UIDragEventArgs>(OnSceneWindowDragOver);
            }
        }

        // while match material mode is on, the scene window gets events piped in, and deactives unspecified hotkey cheats
        private void RemoveHandlersFromSceneWindow()
        {
            // Does nothing when there is no scene window. Otherwise it removes the hook by
            // mTriggersHandle and unsubscribes the same four handlers that
            // AddHandlersToSceneWindow added.
            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            if (sceneWindow != null)
            {
                sceneWindow.RemoveTriggerHook(mTriggersHandle);
                sceneWindow.TriggerDown -= new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
                sceneWindow.DragDrop -= new UIEventHandler<UIDragEventArgs>(OnSceneWindowDragDrop);
                sceneWindow.DragOver -= new UIEventHandler<UIDragEventArgs>(OnSceneWindowDragOver);
                sceneWindow.DragEnter -= new UIEventHandler<UIDragEventArgs>(OnSceneWindowDragOver);
            }
        }

        private void OnDesignModeFoundPattern(object sender, World.DesignModePatternEventArgs args)
        {
            // Records the pattern and preset keys reported for the hovered scene item, replacing
            // the previous pair.
            mHoverPatternKey = args.PatternKey;
            mHoverPresetKey = args.PresetKey;
        }

        private void OnPresetAppliedToPart(CASPart part, string preset)
        {
            // While mUpdateThumbnail is false, preset changes to parts do not refresh the
            // thumbnail.
            if (!mUpdateThumbnail)
            {
                return;
            }
            switch(part.BodyType)
            {
                // Preset changes on ears, feet and ring fingers return without a refresh. Every
                // other body type refreshes the current sim thumbnail through CASPuck.
                case BodyTypes.LeftEar:
                case BodyTypes.RightEar:
                case BodyTypes.LeftFoot:
                case BodyTypes.RightFoot:
                case BodyTypes.RightRingFinger:
                case BodyTypes.LeftRingFinger:
                    return;
                default:
                    CASPuck.Instance.OnDynamicUpdateCurrentSimThumbnail();
                    break;
            }
        }

        // The 'c' key onceapparently has cheat functionlity
        // In-Game Style Builder wants to use 'c' for taking color from scene, so .. here we go
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs args)
        {
            // Only this one trigger code acts, and it cancels any drag in progress. Other triggers
            // pass through untouched.
            if (args.TriggerCode == 0x02551003)
            {
                CancelDrag();
            }
        }

        // Receive drags delivered to the scene window
        private void OnSceneWindowDragDrop(WindowBase sender, UIDragEventArgs args)
        {
            // Drops are ignored while the design mode tool is off. The drag type is not reset on
            // this path.
            if (!DesignModeToolActive)
            {
                return;
            }
            // A drop with nothing designable under the cursor ends the drag without applying
            // anything.
            if (mHoverObject == null)
            {
                mDragType = DragType.None;
                return;
            }

            Audio.StartSound("ui_style_plop");

            // Holding Shift at drop time sets Flood on the target. The flag is set before either
            // the preset or the transfer branch runs.
            mHoverObject.Flood = ((args.Modifiers & Modifiers.kModifierMaskShift) != 0);
            if (mDragType == DragType.Preset)
            {
                // Dropping a preset onto an object that already matches it does nothing and ends
                // the drag.
                if (mHoverObject.MatchesCurrent())
                {
                    mDragType = DragType.None;
                    return;
                }

                // A full preset (name plus complate dictionary) is applied on a later simulator
                // update through ApplyPresetToHoverTask. The window is disabled until then.
                if (args.Data is KeyValuePair<string, Dictionary<string, Complate>>)
                {
                    // do this as an update to make sure we aren't blocking
                    Enabled = false;
                    Simulator.AddObject(new OneShotFunctionWithParams(ApplyPresetToHoverTask, args.Data));
                }
                else if (args.Data is ResourceKey)
                {
                    // Create the complates by finding matching colors
                    ResourceKey colorKey = (ResourceKey)args.Data;
                    // A colour resource key is turned into a list of complates by colour matching,
                    // then keyed by material variable name.
                    ColorInfo colorInfo = ColorInfo.FromResourceKey(colorKey);
                    ArrayList complates = ColorInfo.ApplyColorInfoToComplates(colorInfo);

                    // Add the complates to the match pattern dictionary
                    Dictionary<string, Complate> toBeAppliedComplates = new Dictionary<string, Complate>();
                    for (int i = 0; i < complates.Count; ++i)
                    {
                        if (i == (toBeAppliedComplates.Count - 1))
                        {
                            toBeAppliedComplates.Add("Logo", (complates[i] as Complate));
                        }
                        else if (i < kMaterialVariableNames.Length)
                        {
                            // Complates are keyed by the variable name at the same index. Any
                            // complate at or past kMaterialVariableNames.Length that does not take
                            // the branch above is dropped.
                            toBeAppliedComplates.Add(kMaterialVariableNames[i], (complates[i] as Complate));
                        }
                    }

                    // Now apply the preset
                    KeyValuePair<string, Dictionary<string, Complate>> curPreset = mHoverObject.Patterns;
                    // The new complates are merged into the hover object's current patterns and
                    // committed. Passing true to CommitPreset is the only option shown here.
                    ApplyPresetToPreset(toBeAppliedComplates, curPreset);
                    mHoverObject.CommitPreset(curPreset, true);

                    // Start using the new design object if it was new
                    if (SetNewDesignObject(mHoverObject))
                    {
                        mCurrentPreset = curPreset;
                        Simulator.AddObject(new OneShotFunctionTask(UpdateMaterialSkewerTask));
                    }
                }
                // Dropping onto a CAS part switches highlighting to Limited.
                if (mCurrentDesignObject is CASCompositorObject)
                {
                    Responder.Instance.CASModel.HighlightMode = CASHighlightModes.Limited;
                }
            }

            // Material, multi-colour and colour drops start a transfer. The current object is
            // finalised, then cloned into mPreTransferObject so the state before the transfer is
            // kept, and mTriggerTransferOnReentry is set.
            if (mDragType == DragType.Material || mDragType == DragType.MultiColor || mDragType == DragType.Color)
            {
                if (mCurrentDesignObject != null)
                {
                    mCurrentDesignObject.RequestFinalize();
                }
                mPreTransferObject = (mCurrentDesignObject != null) ? mCurrentDesignObject.Clone() : null;
                mTriggerTransferOnReentry = true;

                // When the switch to the hover object succeeds, the clicked region index becomes
                // the selected skewer slot, the transfer dialog is built from the drag data, and
                // StartTransferTask runs on a later update. mDragType is left unchanged in this
                // branch.
                if (SetNewDesignObject(mHoverObject))
                {
                    mLastSkewerMaterialSelected = mHoverObjectIndex;
                    SetupTransferDialog(args.Data);
                    Simulator.AddObject(new OneShotFunctionTask(StartTransferTask));
                }
                else
                {
                    // When the switch fails, the transfer is abandoned: the flag is cleared and
                    // the clone is disposed and released.
                    mTriggerTransferOnReentry = false;
                    if (mPreTransferObject != null)
                    {
                        mPreTransferObject.Dispose();
                    }
                    mPreTransferObject = null;
                }
            }
            else
            {
                // Preset drops and any other drag types end here, so the drag type is reset after
                // the preset work above.
                mDragType = DragType.None;
            }
        }

        // When we get drags over the scene window, we need to determine what's below the
        // mouse cursor
        private void OnSceneWindowDragOver(WindowBase sender, UIDragEventArgs args)
        {
            // Share and trash drags, and the state with no drag, never test the scene, so scene
            // objects do not accept them.
            if (mDragType == DragType.None || mDragType == DragType.Share || mDragType == DragType.Trash)
            {
                return;
            }
            ScenePickArgs pickArgs = UIManager.GetSceneWindow().GetPickArgs();
            // The pick under the cursor is recomputed on every drag-over, so the hover object
            // tracks the mouse.
            SetHoverObject(pickArgs, args);
        }

        private void SetHoverObject(ScenePickArgs pickArgs, UIDragEventArgs args)
        {
            // mHoverObject is cleared first so a previous hover never carries over. If nothing
            // designable is found, it stays null and the drop is refused.
            mHoverObject = null;
            if (CASController.Singleton != null)
            {
                // A CAS part pick is tried first. Its region becomes mHoverObjectIndex, which
                // later selects the skewer slot on a drop.
                CASPickData data = CASController.Singleton.GetCASPickData();

                mHoverObject = CreateCompositorObject(data.part);
                mHoverObjectIndex = (int)data.partRegion;
            }

            if (mHoverObject == null)
            {
                // Pool and fountain water picks are re-picked as a wall first, then as a floor.
                // The object type and world position are replaced, so the checks below treat them
                // as a pool wall or floor. If neither pick hits, the water type stays.
                if ((pickArgs.mObjectType == ScenePickObjectType.WaterPool) || (pickArgs.mObjectType == ScenePickObjectType.WaterFountain))
                {
                    Vector3 worldPos = new Vector3();
                    Vector3 wallNormal = new Vector3();
                    Vector3 adjacentWallPos = new Vector3();
                    if (World.PickWallAtWindowPoint(pickArgs.mX, pickArgs.mY, ref worldPos, ref wallNormal, ref adjacentWallPos))
                    {
                        pickArgs.mObjectType = ScenePickObjectType.PoolWall;
                        pickArgs.mWorldPos = worldPos;
                    }
                    else if (World.PickFloorAtWindowPoint(pickArgs.mX, pickArgs.mY, ref worldPos))
                    {
                        pickArgs.mObjectType = ScenePickObjectType.Floor;
                        pickArgs.mWorldPos = worldPos;
                    }
                }

                if (pickArgs.mObjectType == ScenePickObjectType.Object)
                {
                    // Objects with CAS id 14 are relabelled as modular stairs and must pass the
                    // build/buy design check at the pick position.
                    if (pickArgs.mCASId == 14)
                    {
                        pickArgs.mObjectType = ScenePickObjectType.ModularStairs;
                        if (CompositorUtil.CanBuildBuyItemBeDesigned(eDesignModeType.ModularStairs, pickArgs.mWorldPos))
                        {
                            mHoverObject = CreateCompositorObject(pickArgs);
                        }
                    }
                    // Objects with CAS id 21 are relabelled as a stilted foundation and checked
                    // the same way as the stairs.
                    if (pickArgs.mCASId == 21)
                    {
                        pickArgs.mObjectType = ScenePickObjectType.StiltedFoundation;
                        if (CompositorUtil.CanBuildBuyItemBeDesigned(eDesignModeType.TerrainStiltedFoundation, pickArgs.mWorldPos))
                        {
                            mHoverObject = CreateCompositorObject(pickArgs);
                        }
                    }
                    else
                    {
                        // Other object picks are checked by object GUID and, when they pass,
                        // wrapped by their object id instead of by pick args.
                        ObjectGuid objectId = new ObjectGuid(pickArgs.mObjectId);
                        if (CompositorUtil.CanObjectBeDesigned(objectId))
                        {
                            mHoverObject = CreateCompositorObject(objectId);
                        }
                    }
                }
                else
                {
                    // Non-object picks map to a design mode type. Invalid types and build lines
                    // are never designable here, and the rest must pass the position check.
                    eDesignModeType type = CompositorUtil.DesignModeTypeFromPickType(pickArgs.mObjectType);
                    if (type != eDesignModeType.Invalid && type != eDesignModeType.BuildLine &&
                        CompositorUtil.CanBuildBuyItemBeDesigned(type, pickArgs.mWorldPos))
                    {
                        mHoverObject = CreateCompositorObject(pickArgs);
                    }
                }
            }
            if (mHoverObject != null)
            {
                // Setting Result accepts the drag, so the drop reaches OnSceneWindowDragDrop. When
                // nothing qualifies, Result is left as the caller set it.
                args.Result = true;
            }
        }

        // Returns the mouse cursor to visible when the drag has completed.
        private void OnDragEnd(WindowBase sender, UIDragEventArgs args)
        {
            if (mDragType == DragType.Material)
            {
                // After a material drag, every skewer slot is returned to its normal shade, and
                // the dragged slot and object are cleared. An index of -1 means nothing is being
                // dragged.
                for (int i = 0; i < mMaterialsSkewerPatternWindow.Length; i++)
                {
                    Window skewerPattern = mMaterialsSkewerPatternWindow[i];
                    skewerPattern.ShadeColor = kNormalPatternShadeColor;
                }
                mDraggedPatternIndex = -1;
                mDraggedPatternObject = null;
            }
            else if (mDragType == DragType.Color)
            {
                // After a colour drag, the shade is reset on each colour slot button. Both colour
                // indices return to -1 and the dragged object is cleared.
                for (int i = 0; i < mColorsPopupWindow.Length; i++)
                {
                    Button skewerPattern = mColorsPopupButton[i];
                    skewerPattern.ShadeColor = kNormalPatternShadeColor;
                }
                mDraggedColorIndex = -1;
                mDraggedColorPatternIndex = -1;
                mDraggedPatternObject = null;
            }
            // Whatever the drag type, the drag state is cleared and both sets of insertion markers
            // are hidden.
            mDragType = DragType.None;
            mMaterialsInsertionMarkers.Visible = false;
            mColorsInsertionMarkers.Visible = false;
            // If a CAS part is being designed, highlighting goes back to Limited after any drag.
            if (mCurrentDesignObject is CASCompositorObject)
            {
                Responder.Instance.CASModel.HighlightMode = CASHighlightModes.Limited;
            }
        }
    }
}
