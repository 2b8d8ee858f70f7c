/*
 * Drives the Edit Town info panel, which shows details and action buttons for a household or lot
 * picked from the world, the clipboard or the library. Load builds the layout. Init registers the
 * single live instance in sInstance, looks up every child control, wires the click handlers and
 * subscribes to the model's ItemSelected and the scene window's mouse-down. Each selection flows
 * through OnItemSelected into Show. Show picks the visible buttons from the item's source, fills
 * captions by bin type, re-lays out the panel, and then applies locking and per-button enabled
 * states. The button handlers pass the stored mInfo and mSource to controllers, tools or queued
 * simulator tasks.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.SimIFace.Enums;
using System;

namespace Sims3.UI.GameEntry
{
    /// <summary>
    /// Single-instance window. Static members (sLayout, sInstance and the lot-locking flag) are
    /// shared. Per-selection state lives in mInfo and mSource until the next Show call replaces it.
    /// </summary>
    public class EditTownInfoPanel : Window
    {
        /// <summary>
        /// Holds the layout created by Load. Unload shuts it down, disposes it and nulls it, so a
        /// second Unload skips this part.
        /// </summary>
        private static Layout sLayout = null;

        /// <summary>
        /// Set in Init and cleared in Dispose and Unload. Show, OnPlaceClick and OnCloseClick read
        /// and write Visible through it, so they expect Init to have run.
        /// </summary>
        private static EditTownInfoPanel sInstance = null;

        /// <summary>
        /// Taken from the responder in the constructor. It answers every lot and household query
        /// used to choose buttons, and it raises ItemSelected.
        /// </summary>
        private IEditTownModel mModel = null;

        /// <summary>
        /// Indexed by ButtonArrayIndex, and Count sizes it to 15 slots. The Hide slot can be null,
        /// so loops and Hide-specific code null-check it.
        /// </summary>
        private Button[] mActionButtons = new Button[(int)ButtonArrayIndex.Count];
        private Window mMainPanel;
        private Window mHouseholdPanel;
        private Window mHouseholdThumbnail;
        private TextEdit mHouseholdName;
        private Text mHouseholdFunds;
        private TextEdit mHouseholdDescription;
        private WindowBase mHouseholdDescriptionBG;
        private DifficultyMeter mHouseholdDifficulty;
        private Window mLotPanel;
        private TextEdit mLotName;
        private TextEdit mLotDescription;
        private WindowBase mLotDescriptionBG;
        private Text mLotAddress;
        private Text mLotSize;
        private Window mLotThumbnail;
        private Button mCloseButton;
        private Button mLockUnlockButton;
        private WindowBase mButtonPanel;

        /// <summary>
        /// Item and origin from the last Show call, and every button handler acts on them. Show
        /// overwrites both even when hiding, so mInfo can be null and most handlers check it first.
        /// </summary>
        private UIBinInfo mInfo;
        private InfoType mInfoType;
        private InfoSource mSource;
        /// <summary>
        /// Gates whether UpdateWindowVisiblity moves the main panel down by the amount it shrank.
        /// </summary>
        private bool mAdjustYPos = true;
        /// <summary>
        /// Cleared briefly by OnPlaceClick so that Show skips its open and close sounds while the
        /// tool and selection change.
        /// </summary>
        private bool mTriggerSound = true;
        /// <summary>
        /// Layout baselines captured in Init. UpdateWindowVisiblity restores both before applying
        /// its offsets, so repeated layouts do not add up.
        /// </summary>
        private Vector2 mOriginalLotPanelPos;
        private Vector2 mOriginalButtonPanelPos;
        /// <summary>
        /// Window position taken in Init. ChangeInfoTask puts the window back here before it redoes
        /// the layout.
        /// </summary>
        private Vector2 mAdjustedPosition;
        /// <summary>
        /// Static, so the setting outlives a panel instance. It is read only through
        /// LotLockingEnabled, which also counts World.IsEditInGameFromWBMode() as enabled.
        /// </summary>
        private static bool mLotLockingEnabled = false;
        /// <summary>
        /// Slot order in mActionButtons. SetupButtons tests bit 1 &lt;&lt; index, so this order
        /// must match the bit positions in ButtonAvailableFlags.
        /// </summary>
        private enum ButtonArrayIndex
        {
            PlaceCopy,
            Evict,
            Split,
            EditInfo,
            SaveToBin,
            Merge,
            Share,
            Delete,
            ChangeType,
            CopyToClipboard,
            PlaceMove,
            BuildBuy,
            Hide,
            SwitchTo,
            ChangeHouseboat,
            Count,
        }

        /// <summary>
        /// Bit masks that line up with ButtonArrayIndex. PlaceCopy is 1 (bit 0), and each 2
        /// &lt;&lt; n equals 1 &lt;&lt; (n + 1). So Evict = 2 &lt;&lt; 0 = 2 is bit 1, and
        /// ChangeHouseboat = 2 &lt;&lt; 13 = 16384 is bit 14, matching its index 14. The combined
        /// values below are the button sets Show hands to SetupButtons.
        /// </summary>
        private enum ButtonAvailableFlags
        {
            None                                        = 0,
            PlaceCopy                                   = 1,
            Evict                                       = 2 << 0,
            Split                                       = 2 << 1,
            EditInfo                                    = 2 << 2,
            SaveToBin                                   = 2 << 3,
            Merge                                       = 2 << 4,
            Share                                       = 2 << 5,
            Delete                                      = 2 << 6,
            ChangeType                                  = 2 << 7,
            CopyToClipboard                             = 2 << 8,
            PlaceMove                                   = 2 << 9,
            BuildBuy                                    = 2 << 10,
            Hide                                        = 2 << 11,
            SwitchTo                                    = 2 << 12,
            ChangeHouseboat                             = 2 << 13,

            ButtonsLibraryNonInstalledItem              = Share | Delete | PlaceCopy,
            ButtonsLibraryInstalledItem                 = Hide | Share | PlaceCopy,
            ButtonsClipboard                            = EditInfo | SaveToBin | Share | Delete | PlaceMove,
            ButtonsHouseholdClipboard                   = Split | EditInfo | SaveToBin | Merge | Share | Delete | PlaceMove,
            ButtonsHouseholdLotClipboard                = EditInfo | SaveToBin | Share | Delete | PlaceMove,
            ButtonsInWorld                              = EditInfo | SaveToBin | Share | ChangeType | BuildBuy,
            /// <summary>
            /// Example: EditInfo | SaveToBin | Share = 8 | 16 | 64 = 88, which SetupButtons reads
            /// as indices 3, 4 and 6.
            /// </summary>
            ButtonsOwnedInWorld                         = EditInfo | SaveToBin | Share,
            ButtonsInWorldHousehold                     = Evict | Split | EditInfo | SaveToBin | Merge | Share,
            /// <summary>
            /// Built from the household set plus SwitchTo. The two vacation sets reuse the
            /// household and owned sets unchanged.
            /// </summary>
            ButtonsInWorldNonActiveHousehold            = ButtonsInWorldHousehold | SwitchTo,
            ButtonsInWorldNonActiveHouseholdVacation    = ButtonsInWorldHousehold,
            ButtonsInWorldActiveHouseholdVacation       = ButtonsOwnedInWorld,
            ButtonsCommunity                            = EditInfo | SaveToBin | Share | ChangeType | BuildBuy,
            ButtonsInWorldEmpty                         = EditInfo | ChangeType | BuildBuy,
            /// <summary>
            /// Show uses this set only for port lots with a gangway object, and it is the only set
            /// that shows ChangeHouseboat.
            /// </summary>
            ButtonsPort                                 = ButtonsInWorld | ChangeHouseboat
        }

        /// <summary>
        /// Recorded in mInfoType by Show. Household-bearing bins map to Household, and lot bins map
        /// to Lot or, for the Port lot filter, to CommunityLot.
        /// </summary>
        internal enum InfoType
        {
            Unknown,
            Household,
            Lot,
            CommunityLot
        }

        // Must match uiresource
        private enum ControlIDs : uint
        {
            /// <summary>
            /// Child control IDs looked up with GetChildByID in Init. A control of the wrong type
            /// yields null through the as cast, and most fields are used afterwards without a null
            /// check.
            /// </summary>
            Base                    = 0x36FC9700,
            PlaceButtonCopy         = 0x36FC9701,
            EvictButton             = 0x36FC9702,
            SplitButton             = 0x36FC9703,
            EditInfoButton          = 0x36FC9704,
            SaveToBinButton         = 0x36FC9705,
            MergeFromLibraryButton  = 0x36FC9706,
            ExportButton            = 0x36FC9707,
            DeleteButton            = 0x36FC9708,
            ChangeTypeButton        = 0x36FC9709,
            CopyToClipboardButton   = 0x36FC970A,
            PlaceButtonMove         = 0x36FC970B,
            BuildBuyButton          = 0x36FC970C,
            LockUnlockButton        = 0x36FC970D,
            HideButton              = 0x36FC970E,
            SwitchToButton          = 0x36FC970F,
            ButtonPanel             = 0x36FC9710,
            ChangeHouseboatButton   = 0x36FC9711,
                                     
            HouseholdInfoBase       = 0x36FC9720,
            HouseholdDifficulty     = 0x36FC9721,
            HouseholdFunds          = 0x36FC9722,
            HouseholdThumbnail      = 0x36FC9723,
            HouseholdName           = 0x36FC9724,
            HouseholdDescription    = 0x36FC9725,
            HouseholdDescriptionBG  = 0x36FC9726,

            LotInfoBaseWin          = 0x36FC9730,
            LotInfoThumbnail        = 0x36FC9731,
            LotInfoAddress          = 0x36FC9732,
            LotInfoName             = 0x36FC9733,
            LotInfoDescription      = 0x36FC9734,
            LotInfoSize             = 0x36FC9735,
            LotInfoDescriptionBG    = 0x36FC9736,
            CloseInfoButton         = 0x36FC9740,
        }

        internal static void Load()
        {
            // Loads the named UI layout resource into the GameEntry category and keeps the result
            // in sLayout for Unload.
            ResourceKey loadKey = ResourceKey.CreateUILayoutKey("EditTownInfoPanel", 0x00000000);
            sLayout = UIManager.LoadLayoutAndAddToWindow(loadKey, UICategory.GameEntry);
        }

        internal static void Unload()
        {
            // Clears the instance reference before shutting down and disposing the layout. Nulling
            // sLayout makes repeated calls skip the teardown.
            sInstance = null;
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }
        public static bool LotLockingEnabled
        {
            get
            {
                // Locking counts as enabled when the static flag is set or
                // World.IsEditInGameFromWBMode() is true, so setting the flag to false has no
                // effect in that mode.
                return mLotLockingEnabled || World.IsEditInGameFromWBMode();
            }
            set 
            {
                // Besides storing the flag, the setter refreshes the live panel's lock button if
                // an instance exists, and asks the edit-town model, when present, to refresh its
                // map tags.
                mLotLockingEnabled = value;
                if (sInstance != null) sInstance.UpdateLockingEnabled();
                if (Responder.Instance.EditTownModel != null) Responder.Instance.EditTownModel.RefreshMaptags();
            }
        }

        internal static EditTownInfoPanel Instance
        {
            get { return sInstance; }
        }

        public EditTownInfoPanel(uint winHandle) : base(winHandle)
        {
            // Only the model is captured here. Control lookup and event wiring wait for Init.
            mModel = Responder.Instance.EditTownModel;
        }

        public override void Init()
        {
            // The static reference is assigned before base.Init runs.
            sInstance = this;
            base.Init();

            // Saved for ChangeInfoTask, which returns the window to this position before re-laying
            // it out.
            mAdjustedPosition = Position;

            mMainPanel = GetChildByID((uint)ControlIDs.Base, true) as Window;

            mCloseButton = GetChildByID((uint)ControlIDs.CloseInfoButton, true) as Button;
            mCloseButton.Click += OnCloseClick;

            // Each slot is filled by control ID. The Share slot uses the export button control.
            mActionButtons[(int)ButtonArrayIndex.PlaceCopy]         = GetChildByID((uint)ControlIDs.PlaceButtonCopy, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.Evict]             = GetChildByID((uint)ControlIDs.EvictButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.Split]             = GetChildByID((uint)ControlIDs.SplitButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.EditInfo]          = GetChildByID((uint)ControlIDs.EditInfoButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.SaveToBin]         = GetChildByID((uint)ControlIDs.SaveToBinButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.Merge]             = GetChildByID((uint)ControlIDs.MergeFromLibraryButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.Share]             = GetChildByID((uint)ControlIDs.ExportButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.Delete]            = GetChildByID((uint)ControlIDs.DeleteButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.ChangeType]        = GetChildByID((uint)ControlIDs.ChangeTypeButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.CopyToClipboard]   = GetChildByID((uint)ControlIDs.CopyToClipboardButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.PlaceMove]         = GetChildByID((uint)ControlIDs.PlaceButtonMove, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.BuildBuy]          = GetChildByID((uint)ControlIDs.BuildBuyButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.Hide]              = GetChildByID((uint)ControlIDs.HideButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.SwitchTo]          = GetChildByID((uint)ControlIDs.SwitchToButton, true) as Button;
            mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat]   = GetChildByID((uint)ControlIDs.ChangeHouseboatButton, true) as Button;

            // PlaceCopy and PlaceMove share OnPlaceClick. Which one is visible depends on the flag
            // set SetupButtons receives: library sets use PlaceCopy and clipboard sets use
            // PlaceMove.
            mActionButtons[(int)ButtonArrayIndex.PlaceCopy].Click          += OnPlaceClick;
            mActionButtons[(int)ButtonArrayIndex.Evict].Click              += OnEvictClick;
            mActionButtons[(int)ButtonArrayIndex.Split].Click              += OnSplitClick;
            mActionButtons[(int)ButtonArrayIndex.EditInfo].Click           += OnEditInfoClick;
            mActionButtons[(int)ButtonArrayIndex.SaveToBin].Click          += OnSaveToBinClick;
            mActionButtons[(int)ButtonArrayIndex.Merge].Click              += OnMergeClick;
            mActionButtons[(int)ButtonArrayIndex.Share].Click              += OnExportAndShareClick;
            mActionButtons[(int)ButtonArrayIndex.Delete].Click             += OnDeleteClick;
            mActionButtons[(int)ButtonArrayIndex.ChangeType].Click         += OnChangeTypeClick;
            mActionButtons[(int)ButtonArrayIndex.CopyToClipboard].Click    += OnCopyToClipboardClick;
            mActionButtons[(int)ButtonArrayIndex.PlaceMove].Click          += OnPlaceClick;
            mActionButtons[(int)ButtonArrayIndex.BuildBuy].Click           += OnBuildBuyClick;
            // Hide is the only action button null-checked before wiring, matching the other
            // Hide-specific checks in this class.
            if (mActionButtons[(int)ButtonArrayIndex.Hide] != null)
            {
                mActionButtons[(int)ButtonArrayIndex.Hide].Click           += OnHideClick;
            }
            mActionButtons[(int)ButtonArrayIndex.SwitchTo].Click           += OnSwitchToClick;
            mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat].Click    += OnChangeHouseboatClick;

            mLockUnlockButton = GetChildByID((uint)ControlIDs.LockUnlockButton, true) as Button;
            // Click applies a lock change. MouseUp covers the disabled state by showing the locked
            // message.
            mLockUnlockButton.Click += OnLockUnlockClick;
            mLockUnlockButton.MouseUp += OnLockUnlockMouseUp;

            mHouseholdPanel = GetChildByID((uint)ControlIDs.HouseholdInfoBase, true) as Window;
            mHouseholdThumbnail = GetChildByID((uint)ControlIDs.HouseholdThumbnail, true) as Window;
            mHouseholdFunds = GetChildByID((uint)ControlIDs.HouseholdFunds, true) as Text;
            mHouseholdDescription = GetChildByID((uint)ControlIDs.HouseholdDescription, true) as TextEdit;
            mHouseholdDescriptionBG = GetChildByID((uint)ControlIDs.HouseholdDescriptionBG, true);
            mHouseholdName = GetChildByID((uint)ControlIDs.HouseholdName, true) as TextEdit;
            mHouseholdDifficulty = GetChildByID((uint)ControlIDs.HouseholdDifficulty, true) as DifficultyMeter;

            mLotPanel = GetChildByID((uint)ControlIDs.LotInfoBaseWin, true) as Window;
            // Baseline for UpdateWindowVisiblity, captured before any layout change.
            mOriginalLotPanelPos = mLotPanel.Position;
            mLotThumbnail = GetChildByID((uint)ControlIDs.LotInfoThumbnail, true) as Window;
            mLotAddress = GetChildByID((uint)ControlIDs.LotInfoAddress, true) as Text;
            mLotDescription = GetChildByID((uint)ControlIDs.LotInfoDescription, true) as TextEdit;
            mLotDescriptionBG = GetChildByID((uint)ControlIDs.LotInfoDescriptionBG, true);
            mLotName = GetChildByID((uint)ControlIDs.LotInfoName, true) as TextEdit;
            mLotSize = GetChildByID((uint)ControlIDs.LotInfoSize, true) as Text;

            mButtonPanel = GetChildByID((uint)ControlIDs.ButtonPanel, true);
            // Same baseline role as the lot panel position: every layout starts from here.
            mOriginalButtonPanelPos = mButtonPanel.Position;

            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            // The subscription is skipped when no scene window exists, and Dispose guards its
            // removal the same way.
            if (sceneWindow != null)
            {
                sceneWindow.GameMouseDown += OnSceneMouseDown;
            }

            // From here on, every selection change from the model reaches OnItemSelected, which
            // drives Show.
            mModel.ItemSelected += OnItemSelected;
        }

        public override void Dispose()
        {
            // Clears sInstance and undoes both subscriptions made in Init before base disposal.
            // After this, the LotLockingEnabled setter finds no instance to update.
            sInstance = null;

            SceneMgrWindow sceneWindow = UIManager.GetSceneWindow();
            if (sceneWindow != null)
            {
                sceneWindow.GameMouseDown -= OnSceneMouseDown;
            }

            mModel.ItemSelected -= OnItemSelected;

            base.Dispose();
        }

        /// <summary>
        /// Records the item and source. Only when showing a non-null item does it run the fixed
        /// sequence: choose visible buttons by source, set the Delete, Hide, Share and SaveToBin
        /// tooltips, fill captions and thumbnails by bin type, re-lay out the panel, reset text
        /// cursors, then update lock enablement and enabled states. UpdateWindowVisiblity reads the
        /// place buttons' visibility, so SetupButtons must come first. Visibility and the sound are
        /// applied last in every case.
        /// </summary>
        internal void Show(bool show, UIBinInfo info, InfoSource source)
        {
            mSource = source;
            mInfo = info;
            // PlaceCopy is reset to enabled, with its default tooltip, on every call. The library
            // checks below can disable it for one item, and that must not carry over to the next.
            mActionButtons[(int)ButtonArrayIndex.PlaceCopy].Enabled = true;
            mActionButtons[(int)ButtonArrayIndex.PlaceCopy].TooltipText = Responder.Instance.LocalizationModel.LocalizeString(0x52DF03A3B779440E);
            if (show && info != null)
            {
                // True when the lot is one of three park sub-types and the current world is
                // active. In the World branch it turns Share and SaveToBin off, and it also picks
                // Share's tooltip below.
                bool activeWorldPark = ((mModel.GetCommercialLotSubType(info.LotId) == CommercialLotSubType.kEP05_CarParkCommercial) && mModel.IsCurrentWorldActive());
                activeWorldPark |= ((mModel.GetCommercialLotSubType(info.LotId) == CommercialLotSubType.kEP11_PublicPark) && mModel.IsCurrentWorldActive());
                activeWorldPark |= ((mModel.GetCommercialLotSubType(info.LotId) == CommercialLotSubType.kEP12_CarPublicPark) && mModel.IsCurrentWorldActive());

                switch (source)
                {
                    // Clipboard lots and household-lots get ButtonsClipboard (PlaceMove, no Split
                    // or Merge). Any other bin type gets the household clipboard set.
                    case InfoSource.Clipboard:
                        if (info.BinType == ExportBinType.Lot)
                        {
                            SetupButtons(ButtonAvailableFlags.ButtonsClipboard);
                        }
                        else if (info.BinType == ExportBinType.HouseholdLot)
                        {
                            SetupButtons(ButtonAvailableFlags.ButtonsClipboard);
                        }
                        else
                        {
                            SetupButtons(ButtonAvailableFlags.ButtonsHouseholdClipboard);
                        }

                        // Share and Delete are forced on, whatever set was chosen.
                        mActionButtons[(int)ButtonArrayIndex.Share].Enabled = true;
                        mActionButtons[(int)ButtonArrayIndex.Delete].Enabled = true;
                        break;
                    case InfoSource.Library:
                        {
                            // DownloadType is cast to a content category. Installed content gets
                            // the hide set and cannot be shared. Other items get the delete set
                            // and stay shareable.
                            bool isInstalled = UIUtils.IsInstalledContent((ResourceKeyContentCategory)info.DownloadType);
                            if (!isInstalled)
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsLibraryNonInstalledItem);
                                mActionButtons[(int)ButtonArrayIndex.Delete].Enabled = true;
                            }
                            else
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsLibraryInstalledItem);
                                if (mActionButtons[(int)ButtonArrayIndex.Hide] != null)
                                {
                                    mActionButtons[(int)ButtonArrayIndex.Hide].Enabled = true;
                                }
                                else
                                {
                                    mActionButtons[(int)ButtonArrayIndex.Delete].Enabled = false;
                                }
                            }

                            mActionButtons[(int)ButtonArrayIndex.Share].Enabled = !isInstalled;

                            // On vacation, university or future worlds, each household Sim is
                            // checked in turn. The first one that cannot be placed disables
                            // PlaceCopy and sets a localized reason tooltip. A null Sim list skips
                            // the check.
                            bool isVacation = GameUtils.IsOnVacation();
                            bool isUniversity = GameUtils.IsUniversityWorld();
                            bool isFuture = GameUtils.IsFutureWorld();

                            if (isVacation || isUniversity || isFuture)
                            {
                                if (mInfo.HouseholdSims != null)
                                    foreach (UISimInfo hhSim in mInfo.HouseholdSims)
                                    {
                                        string reasonKey = null;

                                        // Check whether there are any Sims in the household that may not be placed here
                                        if (hhSim.Species == CASAgeGenderFlags.None || hhSim.Species == CASAgeGenderFlags.Human)
                                        {
                                            // Species None or Human counts as human. Toddlers and
                                            // babies are barred on vacation and university worlds;
                                            // children and teens only on university worlds.
                                            // Example: a teen on a university world sets tooYoung
                                            // and gets TooYoungForUniversityLot, while the same
                                            // teen on vacation passes.
                                            bool tooYoung = ((isVacation || isUniversity) && (hhSim.Age == CASAgeGenderFlags.Toddler || hhSim.Age == CASAgeGenderFlags.Baby));
                                            tooYoung |= (isUniversity && (hhSim.Age == CASAgeGenderFlags.Child || hhSim.Age == CASAgeGenderFlags.Teen));
                                            if (tooYoung)
                                            {
                                                reasonKey = (isVacation) ? "TooYoungForVacationLot" : "TooYoungForUniversityLot";
                                            }

                                            // Checked after age, so a pregnancy key replaces a
                                            // too-young key. For both checks, the key's world part
                                            // follows isVacation first.
                                            if (hhSim.IsPregnant && (isVacation || isUniversity))
                                            {
                                                reasonKey = (isVacation) ? "NoPregnantSimsInVacationLot" : "NoPregnantSimsInUniversityLot";
                                            }
                                        }
                                        else
                                        {
                                            // Any non-human species is barred. The first true flag
                                            // among vacation, university and future picks the key,
                                            // so every restricted world yields a reason.
                                            if (isVacation)
                                            {
                                                reasonKey = "NoPetsInVacationLot";
                                            }
                                            else if (isUniversity)
                                            {
                                                reasonKey = "NoPetsInUniversityLot";
                                            }
                                            else if (isFuture)
                                            {
                                                reasonKey = "NoPetsInFutureLot";
                                            }
                                        }

                                        // The key is appended to a fixed localization path, and
                                        // the break stops the loop at the first Sim with a reason.
                                        if (reasonKey != null)
                                        {
                                            mActionButtons[(int)ButtonArrayIndex.PlaceCopy].Enabled = false;
                                            mActionButtons[(int)ButtonArrayIndex.PlaceCopy].TooltipText = Responder.Instance.LocalizationModel.LocalizeString(string.Format("Ui/Tooltip/GameEntry/EditTown/PlaceHousehold:{0}", reasonKey));
                                            break;
                                        }
                                    }
                            }
                            break;
                        }
                    case InfoSource.World:
                        // In-world household buttons follow ordered checks: neighbour pet adoption
                        // lot, active household, descendant, then whether the normal active-world
                        // case fails or the panel came from game entry. Example: a household that
                        // is not active and not a descendant, in an active non-travel world and
                        // not from game entry, reaches the last branch and gets SwitchTo.
                        if (info.BinType == ExportBinType.InWorldHousehold)
                        {
                            // True when the current world is active and either the world is not
                            // travel-based or World.IsEditInGameFromWBMode() holds.
                            bool activeHouseholdNotOnVacation = (mModel.IsCurrentWorldActive() && (!GameUtils.IsAnyTravelBasedWorld() || World.IsEditInGameFromWBMode()));
                            if (mModel.IsNeighborPetAdoption(info.LotId))
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsOwnedInWorld);
                            }
                            else if (mModel.IsActiveInfo(info) && !activeHouseholdNotOnVacation)
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsOwnedInWorld);
                            }
                            else if (mModel.IsActiveInfo(info) && activeHouseholdNotOnVacation != false)
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsInWorldHousehold);
                            }
                            else if (mModel.IsDescendantInfo(info))
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsOwnedInWorld);
                            }
                            else if (!activeHouseholdNotOnVacation || mModel.FromGameEntry)
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsInWorldHousehold);
                            }
                            else
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsInWorldNonActiveHousehold);
                            }
                        }
                        else if (mModel.LotIsOwned(info.LotId))
                        {
                            SetupButtons(ButtonAvailableFlags.ButtonsOwnedInWorld);
                        }
                        else if (mModel.LotIsEmpty(info.LotId))
                        {
                            SetupButtons(ButtonAvailableFlags.ButtonsInWorldEmpty);
                        }
                        else if (info.LotTypeFilter == (uint)UILotFilters.Port)
                        {
                            if(info.CommercialLotSubType == CommercialLotSubType.kEP19_Port && mModel.HasGangwayObject(info.LotId))
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsPort);
                            }
                            else
                            {
                                SetupButtons(ButtonAvailableFlags.ButtonsInWorld);
                            }
                            // Set after SetupButtons, which always hides the lock button, so port
                            // lots are the only case that shows it.
                            mLockUnlockButton.Visible = true;
                        }
                        else
                        {
                            SetupButtons(ButtonAvailableFlags.ButtonsInWorld);
                        }

                        // Overrides whatever the chosen set implies. Park lots in the active world
                        // cannot be shared or saved; every other world item can.
                        if (activeWorldPark)
                        {
                            mActionButtons[(int)ButtonArrayIndex.Share].Enabled = false;
                            mActionButtons[(int)ButtonArrayIndex.SaveToBin].Enabled = false;
                        }
                        else
                        {
                            mActionButtons[(int)ButtonArrayIndex.Share].Enabled = true;
                            mActionButtons[(int)ButtonArrayIndex.SaveToBin].Enabled = true;
                        }

                        // Delete is enabled for every world item, but its visibility still comes
                        // from the chosen set.
                        mActionButtons[(int)ButtonArrayIndex.Delete].Enabled = true;

                        break;
                }

                // Tooltips follow the enabled states decided above. Delete's text depends on
                // Enabled, and Hide always gets its own text when the control exists.
                if (mActionButtons[(int)ButtonArrayIndex.Delete].Enabled)
                {
                    mActionButtons[(int)ButtonArrayIndex.Delete].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ItemDelete");
                }
                else
                {
                    mActionButtons[(int)ButtonArrayIndex.Delete].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ItemDeleteInvalid");
                }

                if (mActionButtons[(int)ButtonArrayIndex.Hide] != null)
                {
                    mActionButtons[(int)ButtonArrayIndex.Hide].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ItemHide");
                }

                // Share gets the export text when enabled. Otherwise the park case gets the
                // generic unavailable text, and other cases get the delete-invalid key.
                if (mActionButtons[(int)ButtonArrayIndex.Share].Enabled)
                {
                    mActionButtons[(int)ButtonArrayIndex.Share].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:PanelButtonExport");
                }
                else if (!activeWorldPark)
                {
                    mActionButtons[(int)ButtonArrayIndex.Share].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ItemDeleteInvalid");
                }
                else
                {
                    mActionButtons[(int)ButtonArrayIndex.Share].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Traits:Unavailable");
                }

                // SaveToBin's tooltip likewise reflects its Enabled state.
                if (mActionButtons[(int)ButtonArrayIndex.SaveToBin].Enabled)
                {
                    mActionButtons[(int)ButtonArrayIndex.SaveToBin].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:PanelButtonSave");
                }
                else
                {
                    mActionButtons[(int)ButtonArrayIndex.SaveToBin].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/CAS/Traits:Unavailable");
                }

                int width = 0;
                int height = 0;

                // Captions are filled per bin type. Household bins leave lot fields alone and lot
                // bins leave household fields alone, and UpdateWindowVisiblity hides whichever
                // panel is unused.
                switch (info.BinType)
                {
                    case ExportBinType.Household:
                        {
                            mHouseholdName.Caption = info.HouseholdName;
                            // Bio may be null. An empty string lets UpdateWindowVisiblity collapse
                            // the description area.
                            mHouseholdDescription.Caption = (info.HouseholdBio != null) ? info.HouseholdBio : string.Empty;
                            mHouseholdFunds.Caption = UIUtils.FormatMoney(info.HouseholdFunds);
                            mHouseholdDifficulty.SetDifficulty(info.HouseholdDifficulty);
                            // ulong.MaxValue means no lot, so the lot thumbnail is cleared.
                            UpdateThumbnail(info.HouseholdId, ulong.MaxValue);
                            mInfoType = InfoType.Household;
                            UpdateWindowVisiblity(true, false);
                            break;
                        }
                    case ExportBinType.HouseholdLot:
                        {
                            mHouseholdName.Caption = info.HouseholdName;
                            mHouseholdDescription.Caption = (info.HouseholdBio != null) ? info.HouseholdBio : string.Empty;
                            mHouseholdFunds.Caption = UIUtils.FormatMoney(info.HouseholdFunds);
                            mHouseholdDifficulty.SetDifficulty(info.HouseholdDifficulty);
                            mLotName.Caption = info.LotName;

                            // Only world items show an address here. From other sources the field
                            // is emptied.
                            if (source == InfoSource.World)
                            {
                                mLotAddress.Caption = info.LotAddress;
                            }
                            else
                            {
                                mLotAddress.Caption = "";
                            }

                            mLotDescription.Caption = info.LotDescription;

                            SetLotLocalizationKeyInfo(info);

                            // Math.Round uses banker's rounding by default: sizes 29.6 and 20.5
                            // become 30 and 20, shown as "30x20".
                            width = (int)Math.Round(info.LotSizeX);
                            height = (int)Math.Round(info.LotSizeY);
                            mLotSize.Caption = width.ToString() + "x" + height.ToString();
                            UpdateThumbnail(info.HouseholdId, info.LotId);
                            mInfoType = InfoType.Household;
                            UpdateWindowVisiblity(true, true);
                            break;
                        }
                    case ExportBinType.InWorldHousehold:
                        {
                            mHouseholdName.Caption = info.HouseholdName;
                            mHouseholdDescription.Caption = (info.HouseholdBio != null) ? info.HouseholdBio : string.Empty;
                            mHouseholdFunds.Caption = UIUtils.FormatMoney(info.HouseholdFunds);
                            mHouseholdDifficulty.SetDifficulty(info.HouseholdDifficulty);

                            mLotName.Caption = info.LotName;

                            if (source == InfoSource.World)
                            {
                                mLotAddress.Caption = info.LotAddress;
                            }
                            else
                            {
                                // Outside the world, the address field shows the lot's worth
                                // formatted as money.
                                mLotAddress.Caption = UIUtils.FormatMoney(info.LotWorth);
                            }

                            mLotDescription.Caption = info.LotDescription;

                            SetLotLocalizationKeyInfo(info);

                            width = (int)Math.Round(info.LotSizeX);
                            height = (int)Math.Round(info.LotSizeY);
                            mLotSize.Caption = width.ToString() + "x" + height.ToString();
                            UpdateThumbnail(info.HouseholdId, info.LotId);
                            mInfoType = InfoType.Household;
                            UpdateWindowVisiblity(true, true);
                            break;
                        }
                    case ExportBinType.InWorldLot:
                        {
                            mLotName.Caption = info.LotName;

                            // Concat the commercial sub-type, if it exists, to the caption -- signifies what type of EP the lot belongs to 
                            if(info.CommercialLotSubType != CommercialLotSubType.kInvalid)
                            {
                                // The sub-type name goes on a new line in brackets: name "Dock"
                                // with sub-type "Port" becomes "Dock\n(Port)". The newline is
                                // added only when a name exists, so an empty name gives just
                                // "(Port)".
                                string subTypeLocStr = Responder.Instance.EditTownModel.CommercialSubTypeLocalizedName(info.CommercialLotSubType);

                                if (!string.IsNullOrEmpty(mLotName.Caption))
                                {
                                    mLotName.Caption += "\n";
                                }

                                if (!string.IsNullOrEmpty(subTypeLocStr))
                                {
                                    mLotName.Caption += "(" + subTypeLocStr + ")";
                                }
                            }

                            // A null address becomes an empty string here.
                            mLotAddress.Caption = info.LotAddress ?? string.Empty;
                            mLotDescription.Caption = info.LotDescription;

                            SetLotLocalizationKeyInfo(info);

                            width = (int)Math.Round(info.LotSizeX);
                            height = (int)Math.Round(info.LotSizeY);
                            mLotSize.Caption = width.ToString() + "x" + height.ToString();
                            // ulong.MaxValue for the household clears the household thumbnail.
                            UpdateThumbnail(ulong.MaxValue, info.LotId);
                            // Port-filter lots count as community lots, and all others as plain
                            // lots.
                            mInfoType = (info.LotTypeFilter == (uint)UILotFilters.Port) ? InfoType.CommunityLot : InfoType.Lot;
                            UpdateWindowVisiblity(false, true);
                            break;
                        }
                    case ExportBinType.Lot:
                        {
                            mLotName.Caption = info.LotName;

                            // Concat the commercial sub-type, if it exists, to the caption -- signifies what type of EP the lot belongs to 
                            if(info.CommercialLotSubType != CommercialLotSubType.kInvalid)
                            {
                                // Same sub-type suffix rule as for in-world lots.
                                string subTypeLocStr = Responder.Instance.EditTownModel.CommercialSubTypeLocalizedName(info.CommercialLotSubType);

                                if (!string.IsNullOrEmpty(mLotName.Caption))
                                {
                                    mLotName.Caption += "\n";
                                }
                                if (!string.IsNullOrEmpty(subTypeLocStr))
                                {
                                    mLotName.Caption += "(" + subTypeLocStr + ")";
                                }
                            }

                            // World items show the address, and items from other sources show the
                            // formatted worth.
                            if (source == InfoSource.World)
                            {
                                mLotAddress.Caption = info.LotAddress;
                            }
                            else
                            {
                                mLotAddress.Caption = UIUtils.FormatMoney(info.LotWorth);
                            }

                            mLotDescription.Caption = info.LotDescription;

                            SetLotLocalizationKeyInfo(info);

                            width = (int)Math.Round(info.LotSizeX);
                            height = (int)Math.Round(info.LotSizeY);
                            mLotSize.Caption = width.ToString() + "x" + height.ToString();
                            UpdateThumbnail(ulong.MaxValue, info.LotId);
                            mInfoType = (info.LotTypeFilter == (uint)UILotFilters.Port) ? InfoType.CommunityLot : InfoType.Lot;
                            UpdateWindowVisiblity(false, true);
                            break;
                        }

                }

                // Setting the caption has moved the cursor to the end of the string
                // However it scrolls the text box to show the end of the string
                // So, reset the cursor at the start of the string to force the text box back to the start of the string.
                mHouseholdName.CursorIndex = 0;
                mHouseholdDescription.CursorIndex = 0;
                mLotName.CursorIndex = 0;
                mLotDescription.CursorIndex = 0;

                // Runs before SetupEnabledStates, which reads the lock button's visibility as
                // decided during button setup.
                UpdateLockingEnabled();
                SetupEnabledStates();
            }

            // The sound plays only on a real visibility change while mTriggerSound is set, so
            // hiding an already hidden panel is silent.
            if ((sInstance.Visible != show) && mTriggerSound)
            {
                if (show)
                {
                    Audio.StartSound("ui_softwindow_open");
                }
                else
                {
                    Audio.StartSound("ui_softwindow_close");
                }
            }

            sInstance.Visible = show;
        }

        /// <summary>
        /// Copies each non-null localization key into the matching field's tooltip. A null key
        /// leaves the previous tooltip in place, and the name tooltip later decides whether the lot
        /// fields accept mouse input.
        /// </summary>
        private void SetLotLocalizationKeyInfo(UIBinInfo info)
        {
            if (info.LotNameKey != null)
            {
                mLotName.TooltipText = info.LotNameKey;
            }

            if (info.LotAddressKey != null)
            {
                mLotAddress.TooltipText = info.LotAddressKey;
            }

            if (info.LotDescriptionKey != null)
            {
                mLotDescription.TooltipText = info.LotDescriptionKey;
            }
        }

        private void OnItemSelected(UIBinInfo info, InfoSource source)
        {
            // Corner case - any clicks that occur during the move will end up selecting stuff after the click stops
            if (EditTownTool.CurrentTool != EditTownMoveRotateTool.Instance)
            {
                // A null info hides the panel; any other info shows it with its source.
                Show((info != null), info, source);
            }
        }

        /// <summary>
        /// Only with the default tool does a scene click clear the model selection, using a null
        /// item and InfoSource.Unknown. The method returns false in every case.
        /// </summary>
        private bool OnSceneMouseDown(WindowBase w, ref ScenePickArgs args)
        {
            // if we're in default tool and clicking on the ground, clear the selection
            if (EditTownTool.CurrentTool == EditTownDefaultTool.Instance)
            {
                mModel.SetCurrentSelection(null, InfoSource.Unknown);
            }

            return false;
        }

        private void OnCloseClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Returns to the default tool, always plays the close sound and hides the panel,
            // leaving mInfo as it is.
            EditTownTool.CurrentTool = EditTownDefaultTool.Instance;

            Audio.StartSound("ui_softwindow_close");

            sInstance.Visible = false;
        }

        private void OnPlaceClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            if (mInfo != null)
            {
                // Store the info before it clears
                UIBinInfo tempInfo = mInfo;
                InfoSource tempSource = mSource;

                // The item is handed to the place tool before that tool becomes current.
                // mTriggerSound is off around the tool switch and SetCurrentSelection, so any Show
                // reached from them is silent. The close sound then plays once here if the panel
                // is still visible.
                EditTownPlaceTool.Instance.SetItemToPlace(mInfo, mSource);

                sInstance.mTriggerSound = false;
                EditTownTool.CurrentTool = EditTownPlaceTool.Instance;
                mModel.SetCurrentSelection(tempInfo, tempSource);
                sInstance.mTriggerSound = true;

                if (sInstance.Visible)
                {
                    Audio.StartSound("ui_softwindow_close");
                }

                sInstance.Visible = false;
            }
        }

        private void OnBuildBuyClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Ignored without an item or while a save is in progress. All action buttons are
            // disabled first, skipping null slots. Then the panel hides, the camera centres on the
            // lot and building starts on it.
            if (mInfo != null && !Responder.Instance.OptionsModel.SaveGameInProgress)
            {
                for (int loop = 0; loop < mActionButtons.Length; loop++)
                {
                    if (mActionButtons[loop] != null)
                    {
                        mActionButtons[loop].Enabled = false;
                    }
                }

                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;

                sInstance.Visible = false;

                mModel.CenterCamera(mInfo.LotId);
                mModel.BuildOnLot(mInfo.LotId);
            }
        }

        private void OnLockUnlockClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Ignored during a save, without an item, or when the lot ID is ulong.MaxValue. The
            // button's Selected state is sent as the lot's new lock state, and SetupEnabledStates
            // then re-reads the model's lock and updates the dependent buttons.
            if (mInfo != null && !Responder.Instance.OptionsModel.SaveGameInProgress && mInfo.LotId != ulong.MaxValue)
            {
                mModel.SetLotLocked(mInfo.LotId, (w as Button).Selected);
                SetupEnabledStates();
            }
        }

        private void OnLockUnlockMouseUp(WindowBase w, UIMouseEventArgs eventArgs)
        {
            // Acts only when the lock button is disabled and no save is running. It queues a
            // one-shot task that shows the locked message in a dialog using the PauseTask mode.
            if (!Responder.Instance.OptionsModel.SaveGameInProgress && !(w as Button).Enabled)
            {
                Simulator.AddObject(new OneShotFunctionTask(new Function(
                    delegate
                    {
                        SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Maptag:Locked"), ModalDialog.PauseMode.PauseTask);
                        return;
                    })));
            }
        }

        private void OnEvictClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            if (mInfo != null)
            {
                // Eviction needs a real household; ulong.MaxValue marks none.
                if (mInfo.HouseholdId != ulong.MaxValue)
                {
                    EditTownController.Instance.EvictHousehold(mInfo);
                }
            }
        }

        private void OnSwitchToClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // The click only marks the event handled and queues SwitchToClick as a one-shot
            // simulator task, so the dialogs and the exit run in that task rather than inside the
            // click handler.
            eventArgs.Handled = true;
            Simulator.AddObject(new OneShotFunctionTask(new Function(SwitchToClick)));
        }

        internal void SwitchToClick()
        {
            // Does nothing during a save. With a valid active household, the user confirms the
            // change and then a second warning whose text depends on whether EP11 is installed;
            // cancelling either stops the switch. In the place-lots wizard flow, one more prompt
            // must be accepted.
            if (!Responder.Instance.OptionsModel.SaveGameInProgress)
            {
                bool doSwitch = true;

                if (mModel.ValidActiveHousehold)
                {
                    string caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:ChangeActiveHousehold");
                    if (!AcceptCancelDialog.Show(caption))
                    {
                        doSwitch = false;
                    }
                    else if(!GameUtils.IsInstalled(ProductVersion.EP11) )
                    {
                        string warning = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:LoseWPWarning");
                        if (!AcceptCancelDialog.Show(warning))
                        {
                            doSwitch = false;
                        }
                    }
                    else
                    {
                        string warning = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:LoseDescendantWarning");
                        if (!AcceptCancelDialog.Show(warning))
                        {
                            doSwitch = false;
                        }
                    }
                }

                if (doSwitch && mInfo != null)
                {
                    if (!mModel.IsPlaceLotsWizardFlow || AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlaceEPLotsWizard:CancelPrompt")))
                    {
                        EditTownPuck.Instance.UpdateBackButton(true);
                        // Read before the panel hides and edit town exits, then used afterwards to
                        // open the Sim screen for that household.
                        ulong householdId = mInfo.HouseholdId;
                        Visible = false;
                        // IsSwitchingHouseholds is true only while ExitEditTown runs, and it is
                        // reset whatever ExitEditTown returns. On failure, the panel and back
                        // button are restored. On success, the Sim screen opens, the close sound
                        // plays and the wizard flag is cleared.
                        mModel.IsSwitchingHouseholds = true;
                        if (!mModel.ExitEditTown(false))
                        {
                            Visible = true;
                            EditTownPuck.Instance.UpdateBackButton(false);
                        }
                        else
                        {
                            IPlayFlowModel playFlowModel = Responder.Instance.PlayFlowModel;
                            playFlowModel.ActivateSimScreenMaskedFunc(householdId);
                            Audio.StartSound("ui_softwindow_close");
                            mModel.IsPlaceLotsWizardFlow = false;
                        }
                        mModel.IsSwitchingHouseholds = false;
                    }
                }
            }
        }

        private void OnMergeClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Blocked in future worlds with a message. Otherwise the merge tool receives the
            // current item and becomes the active tool.
            if(GameUtils.IsFutureWorld())
            {
                SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:NoMergeInFutureWorld"), ModalDialog.PauseMode.PauseTask);
                return;
            }

            EditTownMergeTool.Instance.SetHouseholdToMergeFrom(mInfo);
            EditTownTool.CurrentTool = EditTownMergeTool.Instance;
        }

        private void OnSplitClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Blocked in future worlds with a message. Otherwise the controller splits the current
            // item's household.
            if(GameUtils.IsFutureWorld())
            {
                SimpleMessageDialog.Show(null, Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/EditTown:NoSplitInFutureWorld"), ModalDialog.PauseMode.PauseTask);
                return;
            }

            EditTownController.Instance.SplitHousehold(mInfo);
        }

        private void OnEditInfoClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Queues ChangeInfoTask with the current item as its argument; the task ignores a null
            // item.
            Simulator.AddObject(new OneShotFunctionWithParams(new FunctionWithParam(ChangeInfoTask), mInfo));
        }

        private void OnSaveToBinClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            if (mInfo != null)
            {
                // Clipboard items are exported from the clipboard and the tool resets to default.
                // Items from any other source go through the world export.
                if (mSource == InfoSource.Clipboard)
                {
                    EditTownController.Instance.ExportFromClipboard(this.mInfo);
                    EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
                }
                else
                {
                    EditTownController.Instance.ExportFromWorld(this.mInfo);
                }
            }
        }

        private void OnExportAndShareClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Routes by the stored source. Library and Clipboard reset to the default tool
            // afterwards, World needs an item, and any other source does nothing.
            switch (mSource)
            {
                case InfoSource.Library:
                    EditTownController.Instance.ShareFromLibrary(this.mInfo);
                    EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
                    break;
                case InfoSource.Clipboard:
                    EditTownController.Instance.ExportAndShareFromClipboard(this.mInfo);
                    EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
                    break;
                case InfoSource.World:
                    if (mInfo != null)
                    {
                        EditTownController.Instance.ExportAndShareFromWorld(this.mInfo);
                    }
                    break;
            }
        }

        private void OnDeleteClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Library items are deleted from the library. Every other source with an item is
            // deleted from the clipboard. Both paths reset to the default tool.
            if (mSource == InfoSource.Library)
            {
                EditTownController.Instance.DeleteFromLibrary(this.mInfo);
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
            else 
            {
                if (mInfo != null)
                {
                    EditTownController.Instance.DeleteFromClipboard(this.mInfo);
                    EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
                }
            }
        }

        private void OnHideClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Acts only for library items; other sources do nothing.
            if (mSource == InfoSource.Library)
            {
                EditTownController.Instance.HideLibraryPackage(this.mInfo);
                EditTownTool.CurrentTool = EditTownDefaultTool.Instance;
            }
        }

        private void OnChangeTypeClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Passes the current lot to the controller's type change when an item is set.
            if (mInfo != null)
            {
                EditTownController.Instance.ChangeLotType(mInfo);
            }
        }

        private void OnCopyToClipboardClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Copies the current lot to the clipboard through the controller when an item is set.
            if (mInfo != null)
            {
                EditTownController.Instance.CopyLotToClipboard(mInfo);
            }
        }

        private void OnChangeHouseboatClick(WindowBase w, UIButtonClickEventArgs eventArgs)
        {
            // Marks the click handled and defers the dialog to a one-shot simulator task.
            eventArgs.Handled = true;
            Simulator.AddObject(new OneShotFunctionTask(new Function(ChangeHouseboatClick)));
        }

        private void ChangeHouseboatClick()
        {
            // The dialog starts from the port's current houseboat size, and the model is written
            // only when the chosen size differs.
            Sims3.SimIFace.Enums.HouseboatSize oldSize = mModel.GetHouseboatSizeOnPort(mInfo.LotId);

            Sims3.SimIFace.Enums.HouseboatSize newSize = oldSize;
            ChangeHouseboatDialog.Show(ref newSize);

            if (newSize != oldSize)
            {
                mModel.ChangeHouseboatSizeOnPort(mInfo.LotId, newSize);
            }
        }

        private void SetupButtons(ButtonAvailableFlags allowedButtons)
        {
            // Shows exactly the buttons whose bit is set and hides the rest, skipping null slots.
            // Example: ButtonsInWorldEmpty = 8 | 256 | 2048 sets indices 3 (EditInfo), 8
            // (ChangeType) and 11 (BuildBuy).
            int buttonFlags = (int)allowedButtons;
            for (int loop = 0; loop < (int)ButtonArrayIndex.Count; loop++)
            {
                Button b = mActionButtons[loop];
                if (b != null)
                {
                    if ((buttonFlags & (1 << loop)) != 0)
                    {
                        b.Visible = true;
                    }
                    else
                    {
                        b.Visible = false;
                    }
                }
            }

            // Always hidden here. Callers that need it, such as the port branch in Show, turn it
            // on afterwards.
            mLockUnlockButton.Visible = false;
        }

        /// <summary>
        /// Runs after SetupButtons and UpdateLockingEnabled in Show, and again after a lock click.
        /// It sets only Enabled and tooltips, never visibility, and it reads mInfo.LotId, so mInfo
        /// must be set.
        /// </summary>
        private void SetupEnabledStates()
        {
            // The lock button mirrors the model only while visible, which means port lots.
            // Otherwise it is deselected so the lock rule below does not apply.
            if(mLockUnlockButton.Visible)
            {
                mLockUnlockButton.Selected = mModel.IsLotLocked(mInfo.LotId); 
            }
            else
            {
                mLockUnlockButton.Selected = false; 
            }

            // A locked lot disables EditInfo, ChangeType and BuildBuy with the locked tooltip. In
            // World.IsEditInGameFromWBMode() they follow the unlocked rules instead.
            if(mLockUnlockButton.Selected && !World.IsEditInGameFromWBMode())
            {
                string disabledMessage = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Maptag:Locked");
                mActionButtons[(int)ButtonArrayIndex.EditInfo].TooltipText = disabledMessage;
                mActionButtons[(int)ButtonArrayIndex.EditInfo].Enabled = false;
                mActionButtons[(int)ButtonArrayIndex.ChangeType].TooltipText = disabledMessage;
                mActionButtons[(int)ButtonArrayIndex.ChangeType].Enabled = false;
                mActionButtons[(int)ButtonArrayIndex.BuildBuy].TooltipText = disabledMessage;
                mActionButtons[(int)ButtonArrayIndex.BuildBuy].Enabled = false;
            }
            else
            {
                mActionButtons[(int)ButtonArrayIndex.EditInfo].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:PanelButtonEdit");
                mActionButtons[(int)ButtonArrayIndex.EditInfo].Enabled = true;

                mActionButtons[(int)ButtonArrayIndex.ChangeType].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:PanelButtonTypeChange");
                mActionButtons[(int)ButtonArrayIndex.ChangeType].Enabled = true;

                // Build and buy is also unavailable on an owned lot, with its own tooltip.
                if(mModel.IsLotOwned(mInfo.LotId))
                {
                    mActionButtons[(int)ButtonArrayIndex.BuildBuy].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:LotOwned");
                    mActionButtons[(int)ButtonArrayIndex.BuildBuy].Enabled = false;
                }
                else
                {
                    mActionButtons[(int)ButtonArrayIndex.BuildBuy].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:ToolEdit");
                    mActionButtons[(int)ButtonArrayIndex.BuildBuy].Enabled = true;
                }
            }

            // Houseboat checks run only when its button is visible. An occupied port, then an
            // obstructed one, disables it; otherwise it is enabled.
            if (mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat].Visible)
            {
                if (mModel.IsPortOccupied(mInfo.LotId))
                {
                    mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/EditTownSetHouseboat:LotOccupied");
                    mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat].Enabled = false;
                }
                else if (mModel.IsPortObstructed(mInfo.LotId))
                {
                    mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Panel:ChangeHouseboat");
                    mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat].Enabled = false;
                }
                else
                {
                    mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Panel:ChangeHouseboat");
                    mActionButtons[(int)ButtonArrayIndex.ChangeHouseboat].Enabled = true;
                }
            }
        }

        private void UpdateLockingEnabled()
        {
            // Null-checked because the LotLockingEnabled setter calls this on whatever instance is
            // live. It enables the lock button with its normal tooltip, or disables it with the
            // locked tooltip.
            if(mLockUnlockButton != null)
            {
                if (LotLockingEnabled)
                {
                    mLockUnlockButton.Enabled = true;
                    mLockUnlockButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/GameEntry/EditTown:LockUnlockButton");
                }
                else
                {
                    mLockUnlockButton.Enabled = false;
                    mLockUnlockButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/Maptag:Locked");
                }
            }
        }

        /// <summary>
        /// Collapses unused parts and resizes the main panel. heightAdjust collects negative
        /// amounts for an empty household description, a hidden household panel, the place-button
        /// row when neither place button shows, an empty lot description, and a hidden lot panel.
        /// Example: household shown with an empty 40-high description, no place buttons of height
        /// 30, lot hidden at 200 gives -270. The main panel then moves to y 270 and its height
        /// becomes this window's height minus 270.
        /// </summary>
        private void UpdateWindowVisiblity(bool isHouseholdVisible, bool isLotVisible)
        {
            float heightAdjust = 0;

            if (isHouseholdVisible)
            {
                if (string.IsNullOrEmpty(mHouseholdDescription.Caption))
                {
                    heightAdjust -= mHouseholdDescription.Area.Height;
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
                heightAdjust -= mHouseholdPanel.Area.Height;
                mHouseholdPanel.Visible = false;
            }

            // Restoring the saved positions first keeps offsets from accumulating across calls.
            mLotPanel.Position = mOriginalLotPanelPos;
            mButtonPanel.Position = mOriginalButtonPanelPos;

            // With neither place button visible, the lot and button panels slide down by the place
            // button's height.
            if (!mActionButtons[(int)ButtonArrayIndex.PlaceCopy].Visible && !mActionButtons[(int)ButtonArrayIndex.PlaceMove].Visible)
            {
                float placeButtonHeight = mActionButtons[(int)ButtonArrayIndex.PlaceCopy].Area.Height;
                mLotPanel.Position = new Vector2(mLotPanel.Position.x, mLotPanel.Position.y + placeButtonHeight);
                mButtonPanel.Position = new Vector2(mButtonPanel.Position.x, mButtonPanel.Position.y + placeButtonHeight);
                heightAdjust -= placeButtonHeight;
            }

            if (isLotVisible)
            {
                // An empty lot description also moves the lot panel down by the description's
                // height and hides its background.
                if (string.IsNullOrEmpty(mLotDescription.Caption))
                {
                    heightAdjust -= mLotDescription.Area.Height;
                    mLotPanel.Position = new Vector2(mLotPanel.Position.x, mLotPanel.Position.y + mLotDescription.Area.Height);
                    mLotDescriptionBG.Visible = false;
                }
                else
                {
                    mLotDescriptionBG.Visible = true;
                }
                
                mLotPanel.Visible = true;

                // Lot fields take mouse input only when the name field has a tooltip, which
                // SetLotLocalizationKeyInfo sets from a localization key.
                if (mLotName.TooltipText != null)
                {
                    mLotName.IgnoreMouse = false;
                    mLotAddress.IgnoreMouse = false;
                    mLotDescription.IgnoreMouse = false;
                }
                else
                {
                    mLotName.IgnoreMouse = true;
                    mLotAddress.IgnoreMouse = true;
                    mLotDescription.IgnoreMouse = true;
                }
            }
            else
            {
                heightAdjust -= mLotPanel.Area.Height;
                mLotPanel.Visible = false;
            }

            // Moving down by the total shrink keeps the main panel's lower edge where it was.
            if (mAdjustYPos)
            {
                mMainPanel.Position = new Vector2(0, -heightAdjust);
            }

            // The height comes from this window's own Area, not the main panel's previous height,
            // so repeated calls do not shrink it further.
            Rect area = mMainPanel.Area;
            area.Height = Area.Height + heightAdjust;
            mMainPanel.Area = area;
        }

        private void UpdateThumbnail(ulong householdID, ulong lotID)
        {
            // ulong.MaxValue for either ID clears that thumbnail. The household image request
            // passes a packaged default image to GetThumbnailImage, while the lot request passes
            // none. Each thumbnail window is invalidated after its image changes.
            ImageDrawable drawable = ((mHouseholdThumbnail.Drawable as ImageDrawable));

            if (drawable != null && householdID != ulong.MaxValue)
            {
                // The key combines the household ID with a fixed resource type, and the request
                // uses the large thumbnail size.
                ResourceKey imgeRes = new ResourceKey(householdID, 0x0B3A415E, 0);
                ThumbnailKey tkey = new ThumbnailKey(imgeRes, ThumbnailSize.Large);
                ResourceKey defaultImage = ResourceKey.CreatePNGKey("game_entry_household_256", 0x0);
                UIImage defaultUIImage = null;

                if (defaultImage != ResourceKey.kInvalidResourceKey)
                {
                    defaultUIImage = UIManager.LoadUIImage(defaultImage);
                }

                drawable.Image = UIManager.GetThumbnailImage(tkey, defaultUIImage);
            }
            else
            {
                drawable.Image = null;
            }
            mHouseholdThumbnail.Invalidate();

            drawable = ((mLotThumbnail.Drawable as ImageDrawable));

            if (lotID != ulong.MaxValue)
            {
                // The lot image is keyed by the lot ID with its own fixed resource type, also at
                // large size.
                ResourceKey imgeRes = new ResourceKey(lotID, 0x436FEE4C, 0);
                ThumbnailKey tkey = new ThumbnailKey(imgeRes, ThumbnailSize.Large);
                drawable.Image = UIManager.GetThumbnailImage(tkey);
            }
            else
            {
                drawable.Image = null;
            }
            mLotThumbnail.Invalidate();
        }

        private void ChangeInfoTask(object obj)
        {
            // Runs as a simulator task queued by OnEditInfoClick. Only when the edit dialog
            // returns true are the four editable captions refreshed from the edited info and their
            // cursors reset. The window then returns to its Init position and the layout is redone
            // with the panels' current visibility, so a description that became empty or non-empty
            // resizes the panel.
            UIBinInfo info = obj as UIBinInfo;
            if (info != null)
            {
                if (EditTownChangeInfo.Show(info))
                {
                    mHouseholdName.Caption = info.HouseholdName;
                    mHouseholdDescription.Caption = info.HouseholdBio;
                    mLotName.Caption = info.LotName;
                    mLotDescription.Caption = info.LotDescription;

                    mHouseholdName.CursorIndex = 0;
                    mHouseholdDescription.CursorIndex = 0;
                    mLotName.CursorIndex = 0;
                    mLotDescription.CursorIndex = 0;

                    Position = mAdjustedPosition;
                    UpdateWindowVisiblity(mHouseholdPanel.Visible, mLotPanel.Visible);
                }
            }
        }
    }
}
