/*
 * Shows a floating info panel for one household, one lot or both, and offers actions for it. The
 * item can come from the library, the world, the in-world info view or university travel. Load and
 * Unload own the layout, and Init binds the child controls and records this instance as the
 * singleton. Show stores the item and its source in mInfo and mSource. It then picks a button set
 * through SetupButtons, fills the captions and thumbnails, and calls UpdateWindowVisiblity to
 * collapse empty sections and resize the panel. The click handlers later read mInfo and mSource
 * and hand the item to the matching PlayFlowController flow, so Show must run before any button
 * acts.
 */
using System;
using Sims3.SimIFace;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.UI.GameEntry
{
    /// <summary>
    /// Reset, ShowCurrent and Show read and set sSingleton.Visible instead of their own Visible, so
    /// they expect this instance to be the one registered by Init.
    /// </summary>
    internal class PlayFlowInfoPanel : Window
    {
        #region Members
        /// <summary>
        /// Holds the layout from Load until Unload shuts it down and disposes it.
        /// </summary>
        private static Layout sLayout = null;
        /// <summary>
        /// Set in Init and cleared in Dispose and Unload. Reset, ShowCurrent and Show dereference
        /// it, so they must only be called while an initialized instance exists.
        /// </summary>
        private static PlayFlowInfoPanel sSingleton = null;

        /// <summary>
        /// Taken from the Responder in the constructor. It is used to clear the selected bin
        /// content on a library close and to read travel funds in a university world.
        /// </summary>
        private IPlayFlowModel mModel = null;

        // Top
        private Window mMainPanel = null;

        // Household
        private Window mHouseholdPanel = null;
        /// <summary>
        /// Its ImageDrawable image is replaced by UpdateThumbnail. Its area is also the source
        /// geometry for SelectedItemArea and HouseholdSrcRect.
        /// </summary>
        private Window mHouseholdThumbnail = null;
        private TextEdit mHouseholdName = null;
        private Text mHouseholdFunds = null;
        private TextEdit mHouseholdDescription = null;
        /// <summary>
        /// Shown only when the household description caption is non-empty.
        /// </summary>
        private WindowBase mHouseholdDescriptionBG = null;
        /// <summary>
        /// Filled from the item's difficulty for every bin type that carries a household.
        /// </summary>
        private DifficultyMeter mHouseholdDifficulty = null;

        // Lot
        private Window mLotPanel = null;
        private TextEdit mLotName = null;
        private TextEdit mLotDescription = null;
        /// <summary>
        /// Shown only when the lot description caption is non-empty.
        /// </summary>
        private WindowBase mLotDescriptionBG = null;
        private Text mLotAddress = null;
        /// <summary>
        /// Holds the rounded "XxY" lot size text that Show writes.
        /// </summary>
        private Text mLotSize = null;
        /// <summary>
        /// Its ImageDrawable image is replaced by UpdateThumbnail, and its area feeds IconPos and
        /// LotSrcRect.
        /// </summary>
        private Window mLotThumbnail = null;

        // Buttons and Data
        private Button[] mActionButtons = new Button[(int)ButtonArrayIndex.Count];
        private Button mCloseButton = null;
        /// <summary>
        /// Moved down together with the lot panel when the Place button is hidden.
        /// </summary>
        private WindowBase mButtonPanel = null;
        /// <summary>
        /// Background behind the edit-style buttons. It stays visible only while EditInfo, Delete
        /// or Hide is visible.
        /// </summary>
        private WindowBase mEditBg = null;
        /// <summary>
        /// The item passed to the last Show call. Reset sets it back to null, and the click
        /// handlers act on it.
        /// </summary>
        private UIBinInfo mInfo = null;

        /// <summary>
        /// The context passed to Show. It chooses the button set and how each click handler routes
        /// the item.
        /// </summary>
        private InfoSource mSource = InfoSource.Unknown;
        /// <summary>
        /// Captured in Init so UpdateWindowVisiblity can restore the start position before applying
        /// offsets; without this the offsets from repeated calls would pile up.
        /// </summary>
        private Vector2 mOriginalLotPanelPos = Vector2.Zero;
        /// <summary>
        /// The button panel's layout position, restored for the same reason as the lot panel's.
        /// </summary>
        private Vector2 mOriginalButtonPanelPos = Vector2.Zero;
        /// <summary>
        /// When true, UpdateWindowVisiblity moves the main panel down by the total height it
        /// removed.
        /// </summary>
        private bool mAdjustYPos = true;
        #endregion

        #region Definitions
        /// <summary>
        /// IDs of child windows in the layout. Init resolves them with a recursive GetChildByID.
        /// </summary>
        private enum ControlIDs : uint
        {
            Base = 0x36FC9700,
            PlaceButton = 0x36FC9701,
            EditInfoButton = 0x36FC9704,
            ExportButton = 0x36FC9707,
            DeleteButton = 0x36FC9708,
            /// <summary>
            /// Init tolerates this button being absent from the layout.
            /// </summary>
            HideButton = 0x36FC9709,
            ZoomOnLot = 0x36FC9750,
            ButtonPanel = 0x36FC9710,
            EditBG = 0x36FC9711,

            HouseholdInfoBase = 0x36FC9720,
            HouseholdDifficulty = 0x36FC9721,
            HouseholdFunds = 0x36FC9722,
            HouseholdThumbnail = 0x36FC9723,
            HouseholdName = 0x36FC9724,
            HouseholdDescription = 0x36FC9725,
            HouseholdDescriptionBG = 0x36FC9726,

            LotInfoBaseWin = 0x36FC9730,
            LotInfoThumbnail = 0x36FC9731,
            LotInfoAddress = 0x36FC9732,
            LotInfoName = 0x36FC9733,
            LotInfoDescription = 0x36FC9734,            
            LotInfoSize = 0x36FC9735,
            LotInfoDescriptionBG = 0x36FC9736,

            CloseInfoButton = 0x36FC9740,
        }
        /// <summary>
        /// Each value is both an index into mActionButtons and a bit position in
        /// ButtonAvailableFlags. Count sizes the array and bounds the SetupButtons loop.
        /// </summary>
        private enum ButtonArrayIndex
        {
            Place = 0,
            EditInfo = 1,
            ZoomOnLot = 2,
            Delete = 3,
            Hide = 4,

            Count = 5, // should be last
        }

        /// <summary>
        /// Bit i set means the button at index i is shown. With Place=1, EditInfo=2, ZoomOnLot=4,
        /// Delete=8 and Hide=16, the sets work out as 9 for library non-installed, 17 for library
        /// installed, 7 for in-world and 6 for in-world info.
        /// </summary>
        private enum ButtonAvailableFlags : int
        {
            None = 0,
            Place = 1 << (int)ButtonArrayIndex.Place,
            EditInfo = 1 << (int)ButtonArrayIndex.EditInfo,
            ZoomOnLot = 1 << (int)ButtonArrayIndex.ZoomOnLot,
            Delete = 1 << (int)ButtonArrayIndex.Delete,
            Hide = 1 << (int)ButtonArrayIndex.Hide,

            // Library, info for not installed item
            ButtonsLibraryNonInstalledItem = (Delete | Place),
            // Library, info for installed item (cannot have delete)
            ButtonsLibraryInstalledItem = (Hide | Place),
            // In World Travel
            ButtonsInWorld = (ZoomOnLot | EditInfo | Place),
            // In World Selected
            ButtonsInWorldInfo = (ZoomOnLot | EditInfo),
        }
        #endregion

        // Loads the panel layout.
        internal static void Load()
        {
            // Builds the layout key from the layout name with instance 0, then loads the layout
            // into the GameEntry UI category.
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("PlayFlowInfoPanel", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.GameEntry);
        }
        /// <summary>
        /// Clears the singleton before shutting down and disposing the layout. A repeat call finds
        /// sLayout null and only clears the singleton again.
        /// </summary>
        internal static void Unload()
        {
            sSingleton = null;

            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        internal static PlayFlowInfoPanel Singleton
        {
            get
            {
                return sSingleton;
            }
        }

        /// <summary>
        /// Takes the window handle for the base Window and caches the play flow model.
        /// </summary>
        public PlayFlowInfoPanel(uint winHandle)
            : base(winHandle)
        {
            mModel = Responder.Instance.PlayFlowModel;
        }

        public override void Init()
        {
            // Registers the singleton before any child lookup.
            sSingleton = this;

            base.Init();

            // Main panel that UpdateWindowVisiblity moves and resizes.
            mMainPanel = GetChildByID((uint)ControlIDs.Base, true) as Window;

            // The close button's Click is subscribed without a null check, so the layout must
            // contain it; the same holds for Place, EditInfo, ZoomOnLot and Delete.
            mCloseButton = GetChildByID((uint)ControlIDs.CloseInfoButton, true) as Button;
            mCloseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseClick);

            mActionButtons[(int)ButtonArrayIndex.Place] = GetChildByID((uint)ControlIDs.PlaceButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.Place].Click += new UIEventHandler<UIButtonClickEventArgs>(OnPlaceClick);

            mActionButtons[(int)ButtonArrayIndex.EditInfo] = GetChildByID((uint)ControlIDs.EditInfoButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.EditInfo].Click += new UIEventHandler<UIButtonClickEventArgs>(OnEditInfoClick);

            mActionButtons[(int)ButtonArrayIndex.ZoomOnLot] = GetChildByID((uint)ControlIDs.ZoomOnLot, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.ZoomOnLot].Click += new UIEventHandler<UIButtonClickEventArgs>(OnZoomOnLotClick);            

            mActionButtons[(int)ButtonArrayIndex.Delete] = GetChildByID((uint)ControlIDs.DeleteButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.Delete].Click += new UIEventHandler<UIButtonClickEventArgs>(OnDeleteClick);

            mActionButtons[(int)ButtonArrayIndex.Hide] = GetChildByID((uint)ControlIDs.HideButton, true) as Button;
            // Hide may be missing. Its slot then stays null, which SetupButtons, Show and
            // UpdateWindowVisiblity all check for.
            if (mActionButtons[(int)ButtonArrayIndex.Hide] != null)
            {
                mActionButtons[(int)ButtonArrayIndex.Hide].Click += new UIEventHandler<UIButtonClickEventArgs>(OnHideClick);
            }           

            mEditBg = GetChildByID((uint)ControlIDs.EditBG, true);

            mHouseholdPanel = GetChildByID((uint)ControlIDs.HouseholdInfoBase, true) as Window;
            mHouseholdThumbnail = GetChildByID((uint)ControlIDs.HouseholdThumbnail, true) as Window;
            mHouseholdFunds = GetChildByID((uint)ControlIDs.HouseholdFunds, true) as Text;
            mHouseholdDescription = GetChildByID((uint)ControlIDs.HouseholdDescription, true) as TextEdit;
            mHouseholdDescriptionBG = GetChildByID((uint)ControlIDs.HouseholdDescriptionBG, true);
            mHouseholdName = GetChildByID((uint)ControlIDs.HouseholdName, true) as TextEdit;
            mHouseholdDifficulty = GetChildByID((uint)ControlIDs.HouseholdDifficulty, true) as DifficultyMeter;

            mLotPanel = GetChildByID((uint)ControlIDs.LotInfoBaseWin, true) as Window;
            // Records the layout position so later collapses can start from it.
            mOriginalLotPanelPos = mLotPanel.Position;
            mLotThumbnail = GetChildByID((uint)ControlIDs.LotInfoThumbnail, true) as Window;
            mLotAddress = GetChildByID((uint)ControlIDs.LotInfoAddress, true) as Text;
            mLotDescription = GetChildByID((uint)ControlIDs.LotInfoDescription, true) as TextEdit;
            mLotDescriptionBG = GetChildByID((uint)ControlIDs.LotInfoDescriptionBG, true);
            mLotName = GetChildByID((uint)ControlIDs.LotInfoName, true) as TextEdit;
            mLotSize = GetChildByID((uint)ControlIDs.LotInfoSize, true) as Text;

            mButtonPanel = GetChildByID((uint)ControlIDs.ButtonPanel, true);
            // Same for the button panel.
            mOriginalButtonPanelPos = mButtonPanel.Position;
        }

        /// <summary>
        /// Clears the singleton before the base disposes the window.
        /// </summary>
        public override void Dispose()
        {
            sSingleton = null;
            base.Dispose();
        }

        /// <summary>
        /// Hides the panel, playing the close sound only if it was showing. It also clears mSource
        /// and mInfo, so ShowCurrent cannot reopen it until the next Show.
        /// </summary>
        internal void Reset()
        {
            if (sSingleton.Visible)  
            {   
                Audio.StartSound("ui_softwindow_close");
            }    

            sSingleton.Visible = false;
            mSource = InfoSource.Unknown;
            mInfo = null;
        }

        /// <summary>
        /// Re-shows the last item without refilling anything. It does nothing after Reset or when
        /// already visible.
        /// </summary>
        internal void ShowCurrent()
        {
            if (mInfo != null && sSingleton.Visible == false)
            {
                sSingleton.Visible = true;
                Audio.StartSound("ui_softwindow_open");
            }
        }

        /// <summary>
        /// Stores source and info even when info is null. When show is false and info is non-null,
        /// the content is still refreshed while the panel stays hidden.
        /// </summary>
        internal void Show(bool show, UIBinInfo info, InfoSource source)
        {
            mSource = source;
            mInfo = info;

            // Only the hide direction is handled this early, so the panel closes before it is
            // refilled. Opening waits until the end, so it appears already filled.
            if ((sSingleton.Visible != show) && (show == false))
            {
                Audio.StartSound("ui_softwindow_close");
                sSingleton.Visible = show;
            }

            if (info != null)
            {
                ButtonAvailableFlags buttonToShow = ButtonAvailableFlags.None;
                // For sources with no case here, the buttons keep their visibility from the
                // previous call.
                switch (source)
                {
                    case InfoSource.Library:
                        // The item's DownloadType, cast to a content category, decides whether it
                        // counts as installed.
                        bool isInstalled = UIUtils.IsInstalledContent((ResourceKeyContentCategory)info.DownloadType);
                        if (!isInstalled)
                        {
                            SetupButtons(ButtonAvailableFlags.ButtonsLibraryNonInstalledItem);
                            // Not installed, allow deleting from this view
                            mActionButtons[(int)ButtonArrayIndex.Delete].Enabled = true;
                        }
                        else
                        {
                            SetupButtons(ButtonAvailableFlags.ButtonsLibraryInstalledItem);
                            // SetupButtons changes only Visible, so the Enabled states set here
                            // carry over to later calls.
                            if (mActionButtons[(int)ButtonArrayIndex.Hide] != null)
                            {                                
                                // Hide is only available for 'Featured Content'
                                mActionButtons[(int)ButtonArrayIndex.Hide].Enabled = true;
                            }
                            else
                            {
                                // Can't delete a featured content
                                mActionButtons[(int)ButtonArrayIndex.Delete].Enabled = false;
                            }
                        }
                        break;

                    case InfoSource.World:
                        SetupButtons(ButtonAvailableFlags.ButtonsInWorld);
                        break;

                    case InfoSource.InWorldInfo:
                        SetupButtons(ButtonAvailableFlags.ButtonsInWorldInfo);
                        break;

                    case InfoSource.UniversityTravel:
                        SetupButtons(ButtonAvailableFlags.ButtonsInWorld);
                        break;
                }

                // Name, description, address and lot name captions are blanked first so that
                // fields the bin type does not fill show nothing. Funds, size and difficulty are
                // not reset here.
                int lot_sizex = 0, lot_sizey = 0;
                mHouseholdName.Caption = "";
                mHouseholdDescription.Caption = "";
                mLotAddress.Caption = "";
                mLotDescription.Caption = "";
                mLotName.Caption = "";

                switch (info.BinType)
                {
                    case ExportBinType.Household:
                        mHouseholdName.Caption = info.HouseholdName;
                        mHouseholdDescription.Caption = info.HouseholdBio;
                        mHouseholdFunds.Caption = UIUtils.FormatMoney(info.HouseholdFunds);
                        mHouseholdDifficulty.SetDifficulty(info.HouseholdDifficulty);

                        // UInt64.MaxValue as the lot ID means no lot, so UpdateThumbnail clears
                        // the lot image.
                        UpdateThumbnail(info.HouseholdId, UInt64.MaxValue);
                        UpdateWindowVisiblity(true, false);
                        break;

                    case ExportBinType.HouseholdLot:
                        mHouseholdName.Caption = info.HouseholdName;
                        mHouseholdDescription.Caption = info.HouseholdBio;
                        mHouseholdFunds.Caption = UIUtils.FormatMoney(info.HouseholdFunds);
                        mHouseholdDifficulty.SetDifficulty(info.HouseholdDifficulty);

                        mLotName.Caption = info.LotName;
                        // The address is filled only when the source is World; every other source
                        // blanks it.
                        if (source == InfoSource.World)
                            mLotAddress.Caption = info.LotAddress;
                        else
                            mLotAddress.Caption = "";

                        mLotDescription.Caption = info.LotDescription;
                        // Math.Round uses banker's rounding by default, so sizes 29.6 and 20.5
                        // give 30 and 20, and the caption reads "30x20".
                        lot_sizex = (int)Math.Round(info.LotSizeX);
                        lot_sizey = (int)Math.Round(info.LotSizeY);
                        mLotSize.Caption = lot_sizex.ToString() + "x" + lot_sizey.ToString();

                        UpdateThumbnail(info.HouseholdId, info.LotId);
                        UpdateWindowVisiblity(true, true);
                        break;

                    case ExportBinType.InWorldHousehold:
                        mHouseholdName.Caption = info.HouseholdName;
                        mHouseholdDescription.Caption = info.HouseholdBio;
                        // In a university world the funds come from the model's travel household
                        // funds, not from the item.
                        if (GameUtils.IsUniversityWorld())
                            mHouseholdFunds.Caption = UIUtils.FormatMoney(mModel.GetTravelHouseholdFunds());
                        else
                            mHouseholdFunds.Caption = UIUtils.FormatMoney(info.HouseholdFunds);
                        mHouseholdDifficulty.SetDifficulty(info.HouseholdDifficulty);

                        mLotName.Caption = info.LotName;

                        if (source == InfoSource.World)
                            mLotAddress.Caption = info.LotAddress;
                        else
                            mLotAddress.Caption = "";

                        mLotDescription.Caption = info.LotDescription;
                        lot_sizex = (int)Math.Round(info.LotSizeX);
                        lot_sizey = (int)Math.Round(info.LotSizeY);
                        mLotSize.Caption = lot_sizex.ToString() + "x" + lot_sizey.ToString();

                        UpdateThumbnail(info.HouseholdId, info.LotId);
                        UpdateWindowVisiblity(true, true);
                        break;

                    case ExportBinType.InWorldLot:
                        mLotName.Caption = info.LotName;
                        // For in-world lots the address is shown whatever the source.
                        mLotAddress.Caption = info.LotAddress;
                        mLotDescription.Caption = info.LotDescription;
                        lot_sizex = (int)Math.Round(info.LotSizeX);
                        lot_sizey = (int)Math.Round(info.LotSizeY);
                        mLotSize.Caption = lot_sizex.ToString() + "x" + lot_sizey.ToString();

                        UpdateThumbnail(UInt64.MaxValue, info.LotId);
                        UpdateWindowVisiblity(false, true);
                        break;

                    case ExportBinType.Lot:
                        mLotName.Caption = info.LotName;
                        if (source == InfoSource.World)
                            mLotAddress.Caption = info.LotAddress;
                        else
                            mLotAddress.Caption = "";

                        mLotDescription.Caption = info.LotDescription;
                        lot_sizex = (int)Math.Round(info.LotSizeX);
                        lot_sizey = (int)Math.Round(info.LotSizeY);
                        mLotSize.Caption = lot_sizex.ToString() + "x" + lot_sizey.ToString();

                        UpdateThumbnail(UInt64.MaxValue, info.LotId);
                        UpdateWindowVisiblity(false, true);
                        break;

                    // Invalid or unknown types leave the captions blank. They skip UpdateThumbnail
                    // and UpdateWindowVisiblity, so thumbnails and layout stay as they were for
                    // the previous item.
                    case ExportBinType.Invalid:
                    default:
                        break;
                }

                // Moves each editable field's cursor back to index 0 after its text is replaced.
                mHouseholdName.CursorIndex = 0;
                mHouseholdDescription.CursorIndex = 0;
                mLotName.CursorIndex = 0;
                mLotDescription.CursorIndex = 0;
            }

            // Opens with a sound, or applies the hide again; by now the panel is already hidden
            // when show is false.
            if (sSingleton.Visible != show)
            {
                if (show)
                {
                    Audio.StartSound("ui_softwindow_open");
                }
                sSingleton.Visible = show;
            }
        }

        // Returns the on screen rectangle that the selected item should grow from.
        public Rect SelectedItemArea
        {
            // Maps the household thumbnail's corners from its parent's window coordinates to
            // screen coordinates.
            get
            {
                Rect rect = Rect.Empty;
                WindowBase parentWindow = mHouseholdThumbnail.Parent;
                rect = new Rect(parentWindow.WindowToScreen(mHouseholdThumbnail.Area.TopLeft), parentWindow.WindowToScreen(mHouseholdThumbnail.Area.BottomRight));
                return rect;
            }
        }

        // Returns the position to start the lot info icon.
        public Vector2 IconPos
        {
            get
            {
                // Center of the lot thumbnail, converted through its parent window to screen
                // coordinates.
                return mLotThumbnail.Parent.WindowToScreen(mLotThumbnail.Area.Center());
            }
        }

        /// <summary>
        /// Null when the thumbnail's drawable is not an ImageDrawable, or when UpdateThumbnail
        /// cleared its image.
        /// </summary>
        public UIImage HouseholdImage
        {
            get
            {
                UIImage thumbImage = null;
                ImageDrawable drawable = mHouseholdThumbnail.Drawable as ImageDrawable;
                if (drawable != null)
                {
                    thumbImage = drawable.Image;
                }
                return thumbImage;
            }
        }
        /// <summary>
        /// Null under the same conditions, for the lot thumbnail.
        /// </summary>
        public UIImage LotImage
        {
            get
            {
                UIImage thumbImage = null;
                ImageDrawable drawable = mLotThumbnail.Drawable as ImageDrawable;
                if (drawable != null)
                {
                    thumbImage = drawable.Image;
                }
                return thumbImage;
            }
        }

        /// <summary>
        /// Gives the same rectangle as SelectedItemArea.
        /// </summary>
        public Rect HouseholdSrcRect
        {
            get
            {
                Rect rect = Rect.Empty;
                WindowBase parentWindow = mHouseholdThumbnail.Parent;
                rect = new Rect(parentWindow.WindowToScreen(mHouseholdThumbnail.Area.TopLeft), parentWindow.WindowToScreen(mHouseholdThumbnail.Area.BottomRight));
                return rect;
            }
        }
        /// <summary>
        /// Screen rectangle of the lot thumbnail, computed the same way.
        /// </summary>
        public Rect LotSrcRect
        {
            get
            {
                Rect rect = Rect.Empty;
                WindowBase parentWindow = mLotThumbnail.Parent;
                rect = new Rect(parentWindow.WindowToScreen(mLotThumbnail.Area.TopLeft), parentWindow.WindowToScreen(mLotThumbnail.Area.BottomRight));
                return rect;
            }
        }
        #region Button Events
        /// <summary>
        /// A library close clears the model's selection and resets the panel. Other sources only
        /// hide it and keep mInfo and mSource, so ShowCurrent can bring it back. For World and
        /// UniversityTravel, the flow is also told about the close by passing null, unless
        /// IsHouseholdZooping is set.
        /// </summary>
        private void OnCloseClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            if (mSource == InfoSource.Library)
            {
                // Clears the model's selected bin content as well as the panel's own state.
                mModel.SelectedBinContentId = UInt64.MaxValue; // invalid
                Reset();
                return;
            }
            sSingleton.Visible = false;
            Audio.StartSound("ui_softwindow_close");

            if (mSource == InfoSource.World)
            {
                if (PlayFlowController.Singleton != null && PlayFlowController.Singleton.IsHouseholdZooping == false)
                {
                    PlayFlowInWorldFlow pi = PlayFlowController.Singleton.InWorldFlow as PlayFlowInWorldFlow;
                    if (pi != null)
                    {
                        pi.HouseholdSelectApproved(null);
                    }
                }
            }
            else if (mSource == InfoSource.UniversityTravel)
            {
                if (PlayFlowController.Singleton != null && PlayFlowController.Singleton.IsHouseholdZooping == false)
                {
                    PlayFlowUniversityTravelFlow pi = PlayFlowController.Singleton.UniversityTravelFlow as PlayFlowUniversityTravelFlow;
                    if (pi != null)
                    {
                        pi.HouseholdSelectApproved(null);
                    }
                }
            }
        }

        /// <summary>
        /// Library items are looked up again by ContentId as export bin contents and go to the
        /// import flow, and the panel resets even if nothing was passed on. For World and
        /// UniversityTravel, mInfo itself is passed, and the panel hides only when the guard held.
        /// Other sources do nothing.
        /// </summary>
        private void OnPlaceClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            if (mSource == InfoSource.Library)
            {
                if (mInfo != null && PlayFlowController.Singleton != null && PlayFlowController.Singleton.IsHouseholdZooping == false)
                {
                    PlayFlowImportFlow pi = PlayFlowController.Singleton.ImportFlow as PlayFlowImportFlow;
                    if (pi != null)
                    {
                        IExportBinContents info = Responder.Instance.BinModel.FindExportBinInfo(mInfo.ContentId);
                        pi.HouseholdSelectApproved(info);
                    }
                }
                Reset();
            }
            else if (mSource == InfoSource.World)
            {
                if (mInfo != null && PlayFlowController.Singleton != null && PlayFlowController.Singleton.IsHouseholdZooping == false)
                {
                    PlayFlowInWorldFlow pi = PlayFlowController.Singleton.InWorldFlow as PlayFlowInWorldFlow;
                    if (pi != null)
                    {
                        pi.HouseholdSelectApproved(mInfo);
                    }
                    Visible = false;
                    Audio.StartSound("ui_softwindow_close");
                }
            }
            else if (mSource == InfoSource.UniversityTravel)
            {
                if (mInfo != null && PlayFlowController.Singleton != null && PlayFlowController.Singleton.IsHouseholdZooping == false)
                {
                    PlayFlowUniversityTravelFlow pi = PlayFlowController.Singleton.UniversityTravelFlow as PlayFlowUniversityTravelFlow;
                    if (pi != null)
                    {
                        pi.HouseholdSelectApproved(mInfo);
                    }
                    Visible = false;
                    Audio.StartSound("ui_softwindow_close");
                }
            }
        }

        /// <summary>
        /// Sends the current mInfo along at click time. ChangeInfoTask receives it when the
        /// simulator runs the one-shot object.
        /// </summary>
        private void OnEditInfoClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionWithParams(ChangeInfoTask, mInfo));  // have to do it this way because the show has a modal loop and we don't want to be processing a Yes/No display in the message loop
        }

        /// <summary>
        /// Hides the panel for the camera move, and ZoomComplete shows it again when the controller
        /// calls back. Needs a non-null mInfo and a controller singleton.
        /// </summary>
        private void OnZoomOnLotClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            Visible = false;
            PlayFlowController.Singleton.ZoomOnLot(mInfo.LotId, ZoomComplete);              
        }
        
        private void ZoomComplete()
        {
            Visible = true;
        }

        /// <summary>
        /// Routes the item to share from the world or the library according to mSource. Other
        /// sources, or a null mInfo, do nothing.
        /// </summary>
        private void OnExportAndShareClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            if (mInfo != null)
            {
                switch (mSource)
                {
                    case InfoSource.World:
                        PlayFlowController.Singleton.ShareFromWorld(mInfo);
                        break;

                    case InfoSource.Library:
                        PlayFlowController.Singleton.ShareFromLibrary(mInfo);
                        break;
                }
            }
        }

        private void OnDeleteClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Passes the current item to the controller's library delete.
            PlayFlowController.Singleton.DeleteFromLibrary(mInfo);
        }

        private void OnHideClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Acts only for library-sourced items.
            if (mSource == InfoSource.Library)
            {
                PlayFlowController.Singleton.HideLibraryPackage(mInfo);
            }
        }
        #endregion

        /// <summary>
        /// Example with ButtonsInWorldInfo (6): bit 1 is clear, so Place is hidden; bits 2 and 4
        /// are set, so EditInfo and ZoomOnLot are shown; bits 8 and 16 are clear, so Delete and
        /// Hide are hidden. Null buttons are skipped.
        /// </summary>
        private void SetupButtons(ButtonAvailableFlags allowedButtons)
        {
            int allowedButtonsInt = (int)allowedButtons;
            for (int i = 0; i < (int)ButtonArrayIndex.Count; i++)
            {
                Button button = mActionButtons[i];
                if (button != null)
                {
                    if ((allowedButtonsInt & (1 << i)) != 0)
                    {
                        mActionButtons[i].Visible = true;
                    }
                    else
                    {
                        mActionButtons[i].Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// fAdjustWinPos gathers, as a negative number, the total height of every section removed.
        /// Sections above the lot panel push it and the button panel down by the removed height. At
        /// the end the main panel moves down by the total and shrinks by it. For example, hiding a
        /// 100-high household panel and a 30-high Place button gives -130, so the main panel sits
        /// at y=130 and is 130 shorter than this window.
        /// </summary>
        private void UpdateWindowVisiblity(bool isHouseholdVisible, bool isLotVisible)
        {
            float fAdjustWinPos = 0.0f;

            if (isHouseholdVisible == true)
            {
                // An empty household description drops its height and its background. The
                // household panel itself stays visible.
                if (string.IsNullOrEmpty(mHouseholdDescription.Caption))
                {
                    fAdjustWinPos -= mHouseholdDescription.Area.Height;
                    mHouseholdDescriptionBG.Visible = false;
                }
                else
                {
                    mHouseholdDescriptionBG.Visible = true;
                }
                mHouseholdPanel.Visible = true;
            }
            else
            {
                fAdjustWinPos -= mHouseholdPanel.Area.Height;
                mHouseholdPanel.Visible = false;
            }

            // restore original positons
            mLotPanel.Position = mOriginalLotPanelPos;
            mButtonPanel.Position = mOriginalButtonPanelPos;

            // Without Place, the lot and button panels move down by the Place button's height.
            if (!mActionButtons[(int)ButtonArrayIndex.Place].Visible)
            {
                float y = mActionButtons[(int)ButtonArrayIndex.Place].Area.Height;
                mLotPanel.Position = new Vector2(mLotPanel.Position.x, mLotPanel.Position.y + y);
                mButtonPanel.Position = new Vector2(mButtonPanel.Position.x, mButtonPanel.Position.y + y);
                fAdjustWinPos -= y;
            }

            // Keep the edit background while any edit-row button is visible. Otherwise drop it and
            // move only the lot panel down by the EditInfo button's height.
            if (mActionButtons[(int)ButtonArrayIndex.EditInfo].Visible || mActionButtons[(int)ButtonArrayIndex.Delete].Visible || (mActionButtons[(int)ButtonArrayIndex.Hide] != null && mActionButtons[(int)ButtonArrayIndex.Hide].Visible))
            {
                mEditBg.Visible = true;
            }
            else
            {
                mEditBg.Visible = false;
                float y = mActionButtons[(int)ButtonArrayIndex.EditInfo].Area.Height;
                mLotPanel.Position = new Vector2(mLotPanel.Position.x, mLotPanel.Position.y + y);
                fAdjustWinPos -= y;
            }
            
            if (isLotVisible == true)
            {
                // An empty lot description removes its height and moves the lot panel down by the
                // same amount.
                if (string.IsNullOrEmpty(mLotDescription.Caption))
                {
                    fAdjustWinPos -= mLotDescription.Area.Height;
                    mLotPanel.Position = new Vector2(mLotPanel.Position.x, mLotPanel.Position.y + mLotDescription.Area.Height);
                    mLotDescriptionBG.Visible = false;
                }
                else
                {
                    mLotDescriptionBG.Visible = true;
                }
                mLotPanel.Visible = true;
            }
            else
            {
                // Hiding the lot panel removes its full height from the total.
                fAdjustWinPos -= mLotPanel.Area.Height;
                mLotPanel.Visible = false;
            }

            if (mAdjustYPos)
            {
                mMainPanel.Position = new Vector2(0, -fAdjustWinPos);
                // Keeps the main panel's top from going above this window's parent origin by
                // placing it at -Position.y.
                if (mMainPanel.Position.y + Position.y < 0)
                {
                    mMainPanel.Position = new Vector2(0, 0 - Position.y);
                }
            }

            // The height is based on this window's full height rather than the main panel's
            // current height, so repeated calls do not shrink it further.
            Rect area = mMainPanel.Area;
            area.Height = Area.Height + fAdjustWinPos;
            mMainPanel.Area = area;
        }

        /// <summary>
        /// UInt64.MaxValue in either ID means no thumbnail, and that image is cleared. Only the
        /// household thumbnail gets a fallback image.
        /// </summary>
        private void UpdateThumbnail(ulong householdID, ulong lotID)
        {
            ImageDrawable drawable = mHouseholdThumbnail.Drawable as ImageDrawable;

            if (drawable != null && householdID != UInt64.MaxValue)
            {
                // Builds the household thumbnail key from the household ID with a fixed type and
                // group 0, and requests the large size.
                ResourceKey key = new ResourceKey(householdID, 0x0B3A415E, 0);
                ThumbnailKey thumb = new ThumbnailKey(key, ThumbnailSize.Large);
                ResourceKey fallbackImageId = ResourceKey.CreatePNGKey("game_entry_household_256", 0);

                UIImage fallback = null;
                // The fallback PNG is loaded only when its key is valid; otherwise
                // GetThumbnailImage gets a null fallback.
                if (fallbackImageId != ResourceKey.kInvalidResourceKey)
                {
                    fallback = UIManager.LoadUIImage(fallbackImageId);
                }

                drawable.Image = UIManager.GetThumbnailImage(thumb, fallback);
            }
            else
            {
                drawable.Image = null;
            }

            // Invalidate makes the thumbnail redraw with its new image.
            mHouseholdThumbnail.Invalidate();

            drawable = mLotThumbnail.Drawable as ImageDrawable;
            if (lotID != UInt64.MaxValue)
            {
                // Lot thumbnail key built from the lot ID with its own fixed type. No fallback is
                // given.
                ResourceKey key = new ResourceKey(lotID, 0x436FEE4C, 0);
                ThumbnailKey thumb = new ThumbnailKey(key, ThumbnailSize.Large);
                drawable.Image = UIManager.GetThumbnailImage(thumb);
            }
            else
            {
                drawable.Image = null;
            }

            mLotThumbnail.Invalidate();
        }

        /// <summary>
        /// Runs from the simulator object queued by OnEditInfoClick. The captions are refreshed
        /// only when EditTownChangeInfo.Show returns true for the item.
        /// </summary>
        private void ChangeInfoTask(object obj)
        {
            UIBinInfo con = obj as UIBinInfo;
            if (con != null && EditTownChangeInfo.Show(con))
            {
                mHouseholdName.Caption = con.HouseholdName;
                mHouseholdDescription.Caption = con.HouseholdBio;
                mLotName.Caption = con.LotName;
                mLotDescription.Caption = con.LotDescription;

                mHouseholdName.CursorIndex = 0;
                mHouseholdDescription.CursorIndex = 0;
                mLotName.CursorIndex = 0;
                mLotDescription.CursorIndex = 0;

                // Re-lays out with the current panel visibility, since an edited description may
                // have become empty or non-empty.
                UpdateWindowVisiblity(mHouseholdPanel.Visible, mLotPanel.Visible);

                // if our changes were saved, update the household panel
                if (PlayFlowHouseholdPanel.Singleton != null && PlayFlowHouseholdPanel.Singleton.IsShowingSelectedID(con.HouseholdId))
                    PlayFlowHouseholdPanel.Singleton.SetHouseholdInfo(con.HouseholdId, con.HouseholdName, con.HouseholdFunds, con.HouseholdDifficulty);
            }
        }
    }
}
