/*
 * Runs a HUD panel that shows the current sim's name, age or vacation location, aging progress,
 * zodiac sign, gender icon, traits or robot chips, favorites, celebrity button and robot quality
 * meter. Load brings in the layout. The constructor builds the age and zodiac image tables. Init
 * caches child controls, wires button handlers and subscribes to IHudModel events. Model events
 * are routed into UpdateSim and the smaller Update methods, which read data back from the model
 * and set captions, images, tooltips and visibility. OnVisibilityChange drops and re-adds the
 * per-sim subscriptions and refreshes everything on show, while Dispose and Unload remove
 * subscriptions, pending tasks and the trigger hook.
 */
using System;
using Sims3.UI;
using Sims3.UI.CAS;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.Hud
{
    internal class SimologyPanel : Panel
    {
        /// <summary>
        /// Child-window IDs handed to GetChildByID; some are offsets from Base and others are
        /// standalone values.
        /// </summary>
        private enum ControlIDs : uint
        {
            Base                = 0xEF984400,
            TextName            = Base + 0x1,
            TravelTimeText      = Base + 0x2,
            WindowAgeIconCurrent= Base + 0x3,
            WindowAgeIconNext   = Base + 0x4,
            WindowGenderFemaleIcon = Base + 0x5,
            WindowGenderMaleIcon = Base + 0x6,
            FillBarControllerID = Base + 0x7,
            GlassOverlayWinID   = Base + 0x8,
            ItemGridFavorites   = Base + 0x9,
            ItemGridCurrentTraits = Base + 0xA,

            ButtonGeneology     = Base + 0x10,
            ButtonBio           = Base + 0x11,
            ButtoncCaptureMemory = 0x0AF0D6A0,
            ButtonCelebrity     = Base + 0x12,
            ButtonCelebrityGlow = 0x2FA51C33,

            SignIcon            = Base + 0x20,
            SignIconWGender     = Base + 0x21,

            WindowPetGenderMaleIcon   = Base + 0x22,
            WindowPetGenderFemaleIcon = Base + 0x23,
            TextFavoritesTitle = Base + 0x24,

            WindowRobotGenderMaleIcon   = 0x0FA37230,
            WindowRobotGenderFemaleIcon = 0x0FA37240,

            /// <summary>
            /// These small IDs name children inside the per-entry layouts loaded by UpdateFavorites
            /// and AddTrait, not inside the panel. That is why values can repeat across layouts, as
            /// FavsIconEntry and TextTrait both being 0x2 shows.
            /// </summary>
            FavsIconEntry       = 0x2,
            TextTrait           = 0x2,
            ButtonTrait         = 0x3,
            ReinforcedTraitOverlay = 0x4,
            UniversityGraduateTraitOverlay = 0x5,
            SocialGroupTraitOverlay = 0x6,

            RobotContainerWindow     = 0x0F5ECCC0,
            RobotWatermarkBackground = 0x0FA8B770,
            RobotQualityTitle        = 0x0FEA9BC0,
            RobotQualityDescription  = 0x0FEAA180,
            RobotQualityLevel        = 0x064A80AF,
            NoTraitChipsText         = 0x0FEBB330
        }

        /// <summary>
        /// Maps an age-and-species availability flag to its icon. UpdateSim and OnSimAgeChanged
        /// index it directly, so a converted flag that was never added here makes the Dictionary
        /// indexer throw KeyNotFoundException.
        /// </summary>
        private Dictionary<CASAGSAvailabilityFlags, UIImage>
            mAgeIcons;
        /// <summary>
        /// Sign-to-icon table. Zodiac.Unknown maps to null, so a sim with an unknown sign clears
        /// the sign image instead of causing a failed lookup.
        /// </summary>
        private Dictionary<Zodiac, UIImage>
            mZodiacIcons;
        /// <summary>
        /// Layout loaded by Load; Unload only shuts it down and disposes it while it is non-null.
        /// </summary>
        private static Layout sLayout;
        /// <summary>
        /// Set in Init and cleared in Dispose and Unload. Unload reaches the instance through it to
        /// remove the trigger hook.
        /// </summary>
        private static SimologyPanel sInstance = null;

        private Text mSimName;
        private Text mTravelTimeText;
        private Window mSimAgeIcon;
        private Window mSimAgeIconNext;
        private Window mSignIcon;
        private Window mSignIconWGender;
        private Window mMaleWinIcon;
        private Window mFemaleWinIcon;
        private WindowBase mPetMaleWinIcon;
        private WindowBase mPetFemaleWinIcon;

        private WindowBase mRobotMaleWinIcon;
        private WindowBase mRobotFemaleWinIcon;

        private Button mGeneologyButton;
        private Button mCelebrityButton;

        private Window mCelebrityButtonGlow;
        private FillBarController mFillBarConrol;
        
        private WindowBase mFavoritesTitle;
        private WindowBase mTooltipMask;

        private ItemGrid mFavoritesGrid;
        private ItemGrid mCurrentTraitsGrid;


        private const int kMaxAgeGroups = 7;
        /// <summary>
        /// Index into mCurrentTraits of the trait whose button is currently enabled, or -1 for
        /// none. The same number is passed to UpdateActiveTraitWindow as the grid cell position.
        /// </summary>
        private int mCurActiveTraitIndex = -1;

        /// <summary>
        /// Handle returned by AddTriggerHook in Init; Unload passes it back to RemoveTriggerHook.
        /// </summary>
        protected uint mTriggerHandle;

        /// <summary>
        /// GUID of the queued OneShotFunctionTask that opens the scrapbook, or InvalidObjectGuid
        /// when none is pending. ShowScrapbook resets it when it runs, and Dispose destroys a task
        /// that is still queued.
        /// </summary>
        ObjectGuid mShowScrapbookTaskHandle
            = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Same bookkeeping as the scrapbook handle, for the family tree task queued by
        /// OnClickGenealogy and reset by ShowFamilyTreeDialog.
        /// </summary>
        ObjectGuid mShowFamilyTreeTaskHandle
            = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// Reference to the model's robot chips or sim traits, taken by UpdateCurrentTraits.
        /// OnTraitUseUpdated searches it by TraitGuid.
        /// </summary>
        List<ITraitEntryInfo> mCurrentTraits;

        /// <summary>
        /// Source of all sim data and of every event this panel listens to, fetched once in the
        /// constructor from HudController.
        /// </summary>
        IHudModel mHudModel;

        /// <summary>
        /// The three robot quality controls are looked up in UpdateSim only when the current sim is
        /// a robot, so they stay null until the first robot is shown.
        /// </summary>
        private Text mRobotQualityTitle;
        private Text mRobotQualityDescription;
        private BubbleMeter mRobotQualityLevel;

        #region Static Functions
        /// <summary>
        /// Loads the HUDSimologyPanel layout into the NewHUD category and keeps the Layout so
        /// Unload can release it.
        /// </summary>
        internal static void Load()
        {
            ResourceKey layoutKey =
                ResourceKey.CreateUILayoutKey("HUDSimologyPanel", 0);

            sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey,
                            UICategory.NewHUD);
        }

        /// <summary>
        /// Removes the trigger hook only under the same installed-product check Init used to add
        /// it, then shuts down and disposes the layout. sInstance is cleared even when no layout
        /// was loaded.
        /// </summary>
        internal static void Unload()
        {
            if (sLayout != null)
            {
                if ((GameUtils.IsInstalled(ProductVersion.EP3)) &&
                    (sInstance != null))
                {
                    sInstance.RemoveTriggerHook(sInstance.mTriggerHandle);
                }
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
            sInstance = null;
        }
        #endregion

        #region Instance Variables

        internal static SimologyPanel Instance
        {
            get { return sInstance; }
        }
        #endregion Instance

        #region Constructors
        /// <summary>
        /// Gets the HUD model and fills the age and zodiac icon tables for this instance before
        /// Init runs against the child windows.
        /// </summary>
        public SimologyPanel(uint winHandle)
            : base(winHandle)
        {
            mHudModel = HudController.Instance.Model;

            if (mAgeIcons == null)
            {
                mAgeIcons = new Dictionary<
                    CASAGSAvailabilityFlags, UIImage>();

                // Each entry pairs an age-and-species flag with a PNG loaded by resource name.
                // Several pet entries share an image; for example LittleDogAdult and
                // LittleDogElder both load the adult dog icon.
                mAgeIcons.Add(CASAGSAvailabilityFlags.HumanBaby,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_baby_r2",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.HumanToddler,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_toddler_r2",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.HumanChild,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_child_r2",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.HumanTeen,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_teen_r2", 0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.HumanYoungAdult,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_yadult_r2",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.HumanAdult,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_adult_r2",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.HumanElder,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_elderly_r2",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.LittleDogChild,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_young_dog",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.LittleDogAdult,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_adult_dog", 0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.LittleDogElder,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_adult_dog", 0)));

                mAgeIcons.Add(CASAGSAvailabilityFlags.CatChild,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_young_cat",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.CatAdult,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_adult_cat", 0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.CatElder,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_elder_cat", 0)));

                mAgeIcons.Add(CASAGSAvailabilityFlags.DogChild,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_young_dog",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.DogAdult,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_adult_dog", 0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.DogElder,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_elder_dog", 0)));

                mAgeIcons.Add(CASAGSAvailabilityFlags.HorseChild,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_young_horse",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.HorseAdult,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_adult_horse",
                                             0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.HorseElder,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_elder_horse",
                                             0)));

                // Raccoons and deer only have adult entries, and they borrow the adult cat and
                // adult horse images.
                mAgeIcons.Add(CASAGSAvailabilityFlags.RaccoonAdult,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_adult_cat", 0)));
                mAgeIcons.Add(CASAGSAvailabilityFlags.DeerAdult,
                UIManager.LoadUIImage(
                    ResourceKey.CreatePNGKey("cas_basics_i_age_adult_horse",
                                             0)));
            }

            if (mZodiacIcons == null)
            {
                // The capacity of 12 is only an initial size. The loop adds one entry per Zodiac
                // value other than Unknown.
                mZodiacIcons = new Dictionary<Zodiac, UIImage>(12);

                // Image names are built from the enum member's name, so a member named X loads
                // "sign_X_sm". Any new Zodiac member needs a PNG with that name.
                foreach (Zodiac zodiacSign in Enum.GetValues(typeof(Zodiac)))
                {
                    // Unknown is skipped here and added with a null image after the loop. If it
                    // were added in the loop too, the later Add would throw on the duplicate key.
                    if (zodiacSign == Zodiac.Unknown)
                    {
                        continue;
                    }

                    mZodiacIcons.Add(zodiacSign,
                        UIManager.LoadUIImage(
                            ResourceKey.CreatePNGKey("sign_" +
                                zodiacSign.ToString() + "_sm", 0)));
                }

                mZodiacIcons.Add(Zodiac.Unknown, null);
            }
        }

        /// <summary>
        /// Registers this object as the singleton, caches references to the layout's child controls
        /// and subscribes to the model. Age and celebrity events are bound unconditionally. The
        /// other per-sim events are bound here only when the panel is already visible, because
        /// OnVisibilityChange manages them from then on.
        /// </summary>
        public override void Init()
        {
            sInstance = this;

            mSimName = GetChildByID((uint)ControlIDs.TextName, true) as Text;
            mTravelTimeText =
                GetChildByID((uint)ControlIDs.TravelTimeText, true) as Text;
            mSimAgeIcon =
                GetChildByID((uint)ControlIDs.WindowAgeIconCurrent, 
                true) as Window;
            mSimAgeIconNext =
               GetChildByID((uint)ControlIDs.WindowAgeIconNext, 
               true) as Window;

            mFillBarConrol = GetChildByID((uint)ControlIDs.FillBarControllerID, 
                true) as FillBarController;
            // Gives the aging bar an initial setting; UpdateAgingBar later assigns MaxValue and
            // Value directly.
            mFillBarConrol.Initialize(0, 1, 0);

            // Overlay whose tooltip UpdateAgingBar fills with the days text for the aging bar.
            mTooltipMask = GetChildByID((uint)ControlIDs.GlassOverlayWinID, true);
            mFavoritesGrid = GetChildByID((uint)ControlIDs.ItemGridFavorites, true) as ItemGrid;
            mCurrentTraitsGrid = GetChildByID((uint)ControlIDs.ItemGridCurrentTraits, true) 
                as ItemGrid;
            mCurrentTraitsGrid.ForceCellTooltips = true;

            mMaleWinIcon = GetChildByID((uint)ControlIDs.WindowGenderMaleIcon, 
                true) as Window;
            mFemaleWinIcon = 
                GetChildByID((uint)ControlIDs.WindowGenderFemaleIcon, 
                true) as Window;
			mPetMaleWinIcon = GetChildByID((uint)ControlIDs.WindowPetGenderMaleIcon, 
                true);
            mPetFemaleWinIcon =
                GetChildByID((uint)ControlIDs.WindowPetGenderFemaleIcon,
                true);
            mFavoritesTitle = GetChildByID((uint)ControlIDs.TextFavoritesTitle,
                true);


            mRobotMaleWinIcon = GetChildByID(
                (uint)ControlIDs.WindowRobotGenderMaleIcon, true);
            mRobotFemaleWinIcon = GetChildByID(
                (uint)ControlIDs.WindowRobotGenderFemaleIcon, true);


            mSignIcon = GetChildByID((uint)ControlIDs.SignIcon, 
                true) as Window;
            mSignIconWGender = GetChildByID((uint)ControlIDs.SignIconWGender, 
                true) as Window;


            mGeneologyButton = GetChildByID((uint)ControlIDs.ButtonGeneology, 
                true) as Button;
            // Button handlers are attached only when the button is found in the layout.
            if (mGeneologyButton != null)
            {
                mGeneologyButton.Click += OnClickGenealogy;
            }

            Button mBiographyButton = GetChildByID(
                (uint)ControlIDs.ButtonBio, true) as Button;
            if (mBiographyButton != null)
            {
                mBiographyButton.Click += OnClickBio;
            }

            mCelebrityButtonGlow = GetChildByID(
                (uint)ControlIDs.ButtonCelebrityGlow, true) as Window;

            mCelebrityButton =
                GetChildByID((uint)ControlIDs.ButtonCelebrity, true) as Button;
            if (mCelebrityButton != null)
            {
                mCelebrityButton.Click += OnClickCelebrity;
                mCelebrityButton.FocusAcquired += OnMouseOverCelebrity;
                mCelebrityButton.FocusLost += OnMouseOutCelebrity;
            }

            // These two stay bound while hidden. OnSimAgeChanged checks Visible itself and still
            // flashes the Simology info state, and UpdateCelebrity runs regardless of visibility.
            mHudModel.SimAgeChanged += OnSimAgeChanged;
            mHudModel.SimCelebrityInfoChanged += OnCelebrityInfoChanged;
            // Visibility-tied subscriptions; if the panel starts hidden, OnVisibilityChange adds
            // them when it is first shown.
            if (Visible)
            {
                mHudModel.SimChanged += OnSimChanged;
                mHudModel.TraitsChanged += OnTraitsChanged;
                mHudModel.TraitUseUpdated += OnTraitUseUpdated;
                mHudModel.SimDaysPerAgingYearChanged +=
                    OnSimDaysPerAgingYearChanged;
                mHudModel.SimFavoritesChanged += OnSimFavoritesChanged;

                mHudModel.SimMotivesChanged += OnMotivesChanged;
            }

            // The CelebrityJournal trigger is hooked only when ProductVersion.EP3 is installed;
            // its handle is kept for Unload.
            if (GameUtils.IsInstalled(ProductVersion.EP3))
            {
                mTriggerHandle = AddTriggerHook(
                    "CelebrityJournal", TriggerActivationMode.kPermanent,
                    1);
                TriggerDown += OnTriggerDown;
            }
            // From here on, showing or hiding the panel drives the rebinding of per-sim handlers
            // and a full UpdateSim.
            VisibilityChange += OnVisibilityChange;
        }

        /// <summary>
        /// Unsubscribes from the model events and destroys any family tree or scrapbook task still
        /// queued, resetting its handle. It then clears the singleton before base disposal.
        /// </summary>
        public override void Dispose()
        {
            sInstance.mHudModel.SimChanged -= sInstance.OnSimChanged;
            sInstance.mHudModel.SimAgeChanged -= sInstance.OnSimAgeChanged;
            sInstance.mHudModel.TraitUseUpdated -= sInstance.OnTraitUseUpdated;

            mHudModel.SimDaysPerAgingYearChanged -=
                OnSimDaysPerAgingYearChanged;
            mHudModel.SimFavoritesChanged -= OnSimFavoritesChanged;
            mHudModel.SimMotivesChanged -= OnMotivesChanged;
            mHudModel.SimCelebrityInfoChanged -= OnCelebrityInfoChanged;
            mHudModel.TraitsChanged -= OnTraitsChanged;

            if (mShowScrapbookTaskHandle != ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DestroyObject(mShowScrapbookTaskHandle);
                mShowScrapbookTaskHandle = ObjectGuid.InvalidObjectGuid;
            }

            if (sInstance.mShowFamilyTreeTaskHandle != 
                ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DestroyObject(mShowFamilyTreeTaskHandle);
                mShowFamilyTreeTaskHandle = ObjectGuid.InvalidObjectGuid;
            }

            sInstance = null;
            base.Dispose();
        }

        #endregion Constructors

        /// <summary>
        /// Resolves the new sim's info from its GUID and redraws the whole panel; UpdateSim returns
        /// at once on a null info.
        /// </summary>
        private void OnSimChanged(ObjectGuid objectGuid)
        {
            SimInfo sim = mHudModel.GetSimInfo(objectGuid);

            UpdateSim(sim);
        }

        /// <summary>
        /// Ignores changes for any sim other than the current one, and also returns when there is
        /// no current sim.
        /// </summary>
        private void OnSimFavoritesChanged(ObjectGuid objectGuid)
        {
            SimInfo currentSimInfo = mHudModel.GetCurrentSimInfo();

            if ((currentSimInfo == null) ||
                (currentSimInfo.mGuid != objectGuid))
            {
                return;
            }
            else
            {
                UpdateFavorites(currentSimInfo);
            }
        }

        private void OnSimDaysPerAgingYearChanged()
        {
            UpdateAgingBar();
        }

        /// <summary>
        /// ShowGenderIcon rereads the current sim from the model rather than using info, so any
        /// motive change re-evaluates which gender or sign icon is visible.
        /// </summary>
        private void OnMotivesChanged(SimInfo info)
        {
            ShowGenderIcon();
        }


        /// <summary>
        /// UpdateCelebrity ignores an info that is null or not the current sim, so events for other
        /// sims change nothing.
        /// </summary>
        private void OnCelebrityInfoChanged(SimInfo info)
        {
            UpdateCelebrity(info);
        }

        /// <summary>
        /// A null sim leaves the trait grid as it was.
        /// </summary>
        private void OnTraitsChanged(SimInfo sim)
        {
            if (sim != null)
            {
                UpdateCurrentTraits(sim);
            }
        }

        /// <summary>
        /// Full refresh for one sim, run on sim change and each time the panel is shown. The age
        /// section picks the vacation display, the normal age icons, or none. The aging bar, traits
        /// and favorites are then rebuilt, zodiac icons and tooltips set, and robot controls
        /// toggled. OnTraitUseUpdated runs last because it needs the freshly filled trait grid.
        /// </summary>
        private void UpdateSim(SimInfo sim)
        {
            if (sim == null)
            {
                return;
            }

            // Age comes from the model's current-sim state, not from the sim argument.
            CASAgeGenderFlags age = mHudModel.SimAge;
            mSimName.Caption = sim.mName;

            // Hidden by default here; only the vacation branch shows it again.
            mTravelTimeText.Visible = false;
            mGeneologyButton.Visible = true;

            UpdateCelebrity(sim);

            // On vacation the age icon is reused to show the current world's icon and name, and
            // the next-age icon is hidden.
            if (GameUtils.IsOnVacation())
            {
                mTravelTimeText.Visible = true;
                mSimAgeIcon.TooltipText =
                    mHudModel.LocationName(GameUtils.GetCurrentWorld());
                mSimAgeIconNext.Visible = false;

                ImageDrawable imageDrawable =
                    mSimAgeIcon.Drawable as ImageDrawable;

                String iconName =
                    mHudModel.LocationIconName(
                    GameUtils.GetCurrentWorld());

                // An empty icon name keeps whatever image was there, but the tooltip still changes
                // to the location name.
                if (!string.IsNullOrEmpty(iconName))
                {
                    imageDrawable.Image =
                        UIManager.LoadUIImage(
                        ResourceKey.CreatePNGKey(
                        iconName,
                        0));
                }
                mSimAgeIcon.Invalidate();

                ShowGenderIcon();
            }
            else if (age != CASAgeGenderFlags.None)
            {
                // The lookup key is the age bits ORed with the species bits, converted by
                // CASAGSAvailabilityFlagsFromCASAgeGenderFlags. The converted value must be one of
                // the keys added in the constructor.
                ISimDescription simDesc =
                    mHudModel.GetSimDescription();

                CASAgeGenderFlags simSpecies =
                    simDesc.Species;

                ImageDrawable imageDrawable =
                    mSimAgeIcon.Drawable as ImageDrawable;

                imageDrawable.Image = mAgeIcons[
                    CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(
                    age | simSpecies)];

                mSimAgeIcon.Invalidate();
                // The image has already been assigned, so it is right if the icon is shown later.
                // When the occult type hides the age icon, only the tooltip is skipped.
                if (sim.OccultInfo.ShowAgeIcon)
                {
                    mSimAgeIcon.Visible = true;
                    mSimAgeIcon.TooltipText = AgeToText(age,
                        simSpecies, simDesc.IsFemale);
                }
                else
                {
                    mSimAgeIcon.Visible = false;
                }

                // Only sims at adult age or younger get a preview of the next age. It uses
                // NextOlderAge with the same species bits, and all other sims have it hidden.
                if (simDesc.AdultOrBelow)
                {
                    imageDrawable =
                        mSimAgeIconNext.Drawable as ImageDrawable;

                    imageDrawable.Image = mAgeIcons[
                        CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(
                        simDesc.NextOlderAge | simSpecies)];

                    mSimAgeIconNext.TooltipText =
                        AgeToText(simDesc.NextOlderAge, simSpecies,
                        simDesc.IsFemale);
                    mSimAgeIconNext.Invalidate();

                    mSimAgeIconNext.Visible = true;
                }
                else
                {
                    mSimAgeIconNext.Visible = false;
                }

                ShowGenderIcon();
            }
            else
            {
                // No known age: both age icons are hidden and the tooltip cleared, and the gender
                // icons are left as they were.
                mSimAgeIcon.Visible = false;
                mSimAgeIconNext.Visible = false;

                mSimAgeIcon.TooltipText = string.Empty;
            }

            // UpdateAgingBar repeats the vacation check itself and switches to trip days when
            // needed.
            UpdateAgingBar();

            UpdateCurrentTraits(sim);

            UpdateFavorites(sim);

            // Both sign windows receive the same image and tooltip, and ShowGenderIcon decides
            // which one is visible. A drawable that is not an ImageDrawable is skipped, but its
            // tooltip is still set. The tooltip key is the fixed prefix followed by the sign's
            // enum name.
            ImageDrawable currentSimSignImageDrawable =
                mSignIcon.Drawable as ImageDrawable;

            if (currentSimSignImageDrawable != null)
            {
                currentSimSignImageDrawable.Image =
                    mZodiacIcons[sim.mZodiac];
            }
            mSignIcon.TooltipText =
                Responder.Instance.LocalizationModel.
                    LocalizeString(
                    "Ui/Caption/HUD/KnownInfoDialog:" + sim.mZodiac);

            currentSimSignImageDrawable =
                mSignIconWGender.Drawable as ImageDrawable;

            if (currentSimSignImageDrawable != null)
            {
                currentSimSignImageDrawable.Image =
                    mZodiacIcons[sim.mZodiac];
            }
            mSignIconWGender.TooltipText = mSignIcon.TooltipText;

            // The robot test reads the model's current sim, not the sim argument. For robots the
            // container window is hidden and the watermark shown. The meter's Initialize receives
            // 0, 10 and the model's integer quality level for that sim.
            if (mHudModel.GetCurrentSimInfo().OccultInfo.OccultType
                               == OccultTypes.Robot)
            {
                GetChildByID((uint)ControlIDs.RobotContainerWindow, true).Visible = false;
                GetChildByID((uint)ControlIDs.RobotWatermarkBackground, true).Visible = true;

                mRobotQualityTitle = GetChildByID(
                    (uint)ControlIDs.RobotQualityTitle, true) as Text;
                mRobotQualityDescription =
                    GetChildByID((uint)ControlIDs.RobotQualityDescription, true) as Text;
                mRobotQualityLevel =
                    GetChildByID((uint)ControlIDs.RobotQualityLevel, true) as BubbleMeter;

                mRobotQualityLevel.Visible = true;
                mRobotQualityDescription.Visible = true;
                mRobotQualityTitle.Visible = true;
                mRobotQualityLevel.Parent.Visible = true;

                int qualityInt = mHudModel.GetRobotCurrentQualityLevelInt(
                    sim.mGuid);
                string qualityString = mHudModel.GetRobotCurrentQualityLevelString(
                    sim.mGuid);

                mRobotQualityLevel.Initialize(0, 10,
                    qualityInt);
                mRobotQualityDescription.Caption = qualityString;

                // The tooltip is localised with the quality string and integer as arguments. It is
                // applied to the description, the title and the meter's parent, so hovering any of
                // them shows the same text.
                string tooltip = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/BotQuality:MeterTooltip", qualityString,
                    qualityInt);
                mRobotQualityDescription.TooltipText = tooltip;
                mRobotQualityTitle.TooltipText = tooltip;
                mRobotQualityLevel.Parent.TooltipText = tooltip;

                mRobotQualityTitle.AutoSize(true);
            }
            else
            {
                // Non-robots get the container back and the watermark hidden; the quality controls
                // are not touched.
                GetChildByID((uint)ControlIDs.RobotContainerWindow, true).Visible = true;
                GetChildByID((uint)ControlIDs.RobotWatermarkBackground, true).Visible = false;
            }

            // Reapplies the in-use trait highlight to the grid UpdateCurrentTraits just rebuilt.
            OnTraitUseUpdated(mHudModel.SimCurrentActiveTrait);

        }


        /// <summary>
        /// Defers opening the family tree to a OneShotFunctionTask and records its GUID so Dispose
        /// can destroy it if it has not yet run. The click is then marked handled.
        /// </summary>
        private void OnClickGenealogy(WindowBase sender,
               UIButtonClickEventArgs eventArgs)
        {
            mShowFamilyTreeTaskHandle =
                Simulator.AddObject(
                new OneShotFunctionTask(ShowFamilyTreeDialog));

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Queues ShowScrapbook the same way and keeps its GUID for Dispose.
        /// </summary>
        private void OnClickBio(WindowBase sender,
               UIButtonClickEventArgs eventArgs)
        {
            mShowScrapbookTaskHandle =
                Simulator.AddObject(new OneShotFunctionTask(ShowScrapbook));

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Handles the CelebrityJournal trigger hooked in Init. It acts only for the one accepted
        /// trigger code, outside CAS and build/buy mode, and only when a sim description exists
        /// that is not toddler or below. A top window must exist and the current sim's celebrity
        /// level must reach the lowest visible level; otherwise the event stays unhandled.
        /// </summary>
        protected void OnTriggerDown(WindowBase sender,
                UITriggerEventArgs eventArgs)
        {
            if ((eventArgs.TriggerCode == 0x0A824292) &&
                (!Responder.Instance.HudModel.IsCasState()) &&
                (!Responder.Instance.HudModel.IsBuildBuyMode()) &&
                (mHudModel.GetSimDescription() != null) &&
                (!mHudModel.GetSimDescription().ToddlerOrBelow))
            {
                WindowBase topDialog = UIManager.GetUITopWindow();
                if (topDialog != null)
                {
                    SimInfo currentSimInfo = mHudModel.GetCurrentSimInfo();
                    if (currentSimInfo.mCelebrityLevel >=
                        mHudModel.LowestVisibleCelebrityLevel)
                    {
                        // Cannot launch the dialog directly at this stage 
                        // because the drawables have not yet been updated.
                        Simulator.AddObject(new OneShotFunctionTask(
                            ShowCelebrityDialog));
                        eventArgs.Handled = true;
                    }
                }
            }
        }

        /// <summary>
        /// The celebrity-level test that OnTriggerDown makes is applied to this button through its
        /// visibility in UpdateCelebrity.
        /// </summary>
        private void OnClickCelebrity(WindowBase sender,
               UIButtonClickEventArgs eventArgs)
        {
            // Cannot launch the dialog directly at this stage because the
            // drawables have not yet been updated.
            Simulator.AddObject(new OneShotFunctionTask(ShowCelebrityDialog));

            eventArgs.Handled = true;
        }

        /// <summary>
        /// While the model asks for the glow, hovering the button hides it and leaving restores it.
        /// When the glow is not wanted, neither handler changes it.
        /// </summary>
        private void OnMouseOverCelebrity(WindowBase sender,
               UIFocusChangeEventArgs eventArgs)
        {
            if ((mCelebrityButtonGlow != null) &&
                (mHudModel.ShowCelebrityButtonGlow))
            {
                mCelebrityButtonGlow.Visible = false;
            }
        }

        private void OnMouseOutCelebrity(WindowBase sender,
               UIFocusChangeEventArgs eventArgs)
        {
            if ((mCelebrityButtonGlow != null) &&
                (mHudModel.ShowCelebrityButtonGlow))
            {
                mCelebrityButtonGlow.Visible = true;
            }
        }

        /// <summary>
        /// Runs as a queued task. The dialog is skipped only when the game state is both pending
        /// and shutting down. The handle is reset either way, so Dispose will not destroy a task
        /// that already ran.
        /// </summary>
        private void ShowFamilyTreeDialog()
        {
            if ((Responder.Instance.IsGameStatePending) &&
                (Responder.Instance.IsGameStateShuttingDown))
            {
                // Game is currently shutting down, skip this click.
            }
            else
            {
                Sims3.UI.FamilyTreeDialog.Show(mHudModel.GetSimDescription());
            }

            mShowFamilyTreeTaskHandle =
                ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// Prompts with the current bio as the default text. A null or empty result leaves the bio
        /// unchanged, so this dialog never writes an empty bio.
        /// </summary>
        private void ShowBioDialog()
        {
            String result = StringInputDialog.Show(
                                Responder.Instance.LocalizationModel.
                                    LocalizeString(
                                    "Ui/Caption/HUD/Simology:Bio"),
                                Responder.Instance.LocalizationModel.
                                    LocalizeString(
                                    "Ui/Caption/CAS/Basics:BiographyPrompt"),
                                mHudModel.GetSimDescription().Bio,
                                false,
                                true);

            if ((result != null) && (result.Length > 0))
            {
                mHudModel.GetSimDescription().Bio = result;
            }
        }

        /// <summary>
        /// Has no shutdown check, unlike the family tree and celebrity tasks. It clears the pending
        /// handle once ScrapbookDialog.Show returns.
        /// </summary>
        private void ShowScrapbook()
        {
            ScrapbookDialog.Show();

            mShowScrapbookTaskHandle =
                ObjectGuid.InvalidObjectGuid;
        }

        /// <summary>
        /// Skipped under the same pending-and-shutting-down test. Otherwise it tells the model the
        /// glow was clicked before opening the journal; no handle is stored for this task.
        /// </summary>
        private void ShowCelebrityDialog()
        {
            if ((Responder.Instance.IsGameStatePending) &&
                (Responder.Instance.IsGameStateShuttingDown))
            {
                // Game is currently shutting down, skip this click.
            }
            else
            {
                mHudModel.GlowClicked();

                CelebrityJournalDialog.Show();
            }
        }

        /// <summary>
        /// Bound even while hidden. For the current sim only, when visible, it repeats the age
        /// section of UpdateSim and rebuilds the aging bar, traits and favorites. Unlike UpdateSim,
        /// the age image is assigned only when the age icon is shown, and the next-age icon is left
        /// alone in the no-age branch.
        /// </summary>
        private void OnSimAgeChanged(ObjectGuid objGuid)
        {
            SimInfo currentSimInfo =
                mHudModel.GetCurrentSimInfo();

            if ((currentSimInfo == null) ||
                (currentSimInfo.mGuid != objGuid))
            {
                return;
            }

            if (Visible)
            {
                CASAgeGenderFlags age = mHudModel.SimAge;
                mTravelTimeText.Visible = false;

                if (GameUtils.IsOnVacation())
                {
                    mTravelTimeText.Visible = true;
                    mSimAgeIcon.TooltipText = mHudModel.LocationName(GameUtils.GetCurrentWorld());
                    mSimAgeIconNext.Visible = false;

                    ImageDrawable imageDrawable = mSimAgeIcon.Drawable as ImageDrawable;

                    String iconName = mHudModel.LocationIconName(GameUtils.GetCurrentWorld());
                    if (!string.IsNullOrEmpty(iconName))
                    {
                        imageDrawable.Image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(iconName, 0));
                    }
                    mSimAgeIcon.Invalidate();

                    ShowGenderIcon();
                }
                else if (age != CASAgeGenderFlags.None)
                {
                    ISimDescription simDesc = mHudModel.GetSimDescription();

                    CASAgeGenderFlags simSpecies = simDesc.Species;


                    if (currentSimInfo.OccultInfo.ShowAgeIcon)
                    {
                        mSimAgeIcon.TooltipText = AgeToText(age, simSpecies, simDesc.IsFemale);

                        ImageDrawable imageDrawable = mSimAgeIcon.Drawable as ImageDrawable;

                        imageDrawable.Image = mAgeIcons[CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(age | simSpecies)];
                        mSimAgeIcon.Invalidate();

                        mSimAgeIcon.Visible = true;
                    }
                    else
                    {
                        mSimAgeIcon.Visible = false;
                    }

                    if (simDesc.AdultOrBelow)
                    {
                        ImageDrawable imageDrawable = mSimAgeIconNext.Drawable as ImageDrawable;

                        imageDrawable.Image = mAgeIcons[CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(simDesc.NextOlderAge | simSpecies)];

                        mSimAgeIconNext.TooltipText = AgeToText(simDesc.NextOlderAge, simSpecies, simDesc.IsFemale);
                        mSimAgeIconNext.Invalidate();

                        mSimAgeIconNext.Visible = true;
                    }
                    else
                    {
                        mSimAgeIconNext.Visible = false;
                    }

                    ShowGenderIcon();
                }
                else
                {
                    mSimAgeIcon.Visible = false;
                    mSimAgeIcon.TooltipText = String.Empty;
                }

                UpdateAgingBar();

                UpdateCurrentTraits(currentSimInfo);

                UpdateFavorites(currentSimInfo);

            }

            // Runs for every age change of the current sim, whether or not the panel is visible.
            HudController.FlashInfoState(InfoState.Simology, FlashLevel.Neutral);
        }

        /// <summary>
        /// Keeps at most one trait button enabled to mark the trait in use. A traitName of 0 or a
        /// missing list clears any highlight. If the stored index still holds the same GUID,
        /// nothing changes. Otherwise the old button is disabled and the list searched: with GUID A
        /// at index 2 and GUID B arriving at index 4, cell 2 is disabled, cell 4 enabled and the
        /// index becomes 4. An unknown GUID leaves -1.
        /// </summary>
        private void OnTraitUseUpdated(ulong traitName)
        {
            if ((traitName != 0) && (mCurrentTraits != null))
            {
                bool isSameTrait = false;

                // The bounds check guards against an index left over from a longer list before the
                // traits were rebuilt.
                if ((mCurActiveTraitIndex >= 0) &&
                    (mCurActiveTraitIndex < mCurrentTraits.Count))
                {
                    ITraitEntryInfo curActiveTrait =
                        mCurrentTraits[mCurActiveTraitIndex];
                    
                    if (traitName != curActiveTrait.TraitGuid)
                    {
                        UpdateActiveTraitWindow(mCurActiveTraitIndex, false);
                        mCurActiveTraitIndex = -1;
                    }
                    else
                    {
                        isSameTrait = true;
                    }
                }

                // trait use updated is not the current index
                if (!isSameTrait && (mCurrentTraits != null))
                {
                    mCurActiveTraitIndex = -1;
                    int indexCount = 0;
                    foreach (ITraitEntryInfo curTrait in mCurrentTraits)
                    {
                        if (traitName == curTrait.TraitGuid)
                        {
                            UpdateActiveTraitWindow(indexCount, true);
                            mCurActiveTraitIndex = indexCount;
                            break;
                        }

                        ++indexCount;
                    }
                }
            }
            else if (mCurActiveTraitIndex >= 0)
            {
                UpdateActiveTraitWindow(mCurActiveTraitIndex, false);
                mCurActiveTraitIndex = -1;
            }
        }

        private void OnVisibilityChange(WindowBase sender,
                    UIVisibilityChangeEventArgs eventArgs)
        {
            // Always remove the bindings first, to ensure no double-binds
            mHudModel.SimChanged -= OnSimChanged;
            mHudModel.SimDaysPerAgingYearChanged -=
                OnSimDaysPerAgingYearChanged;
            mHudModel.TraitUseUpdated -= OnTraitUseUpdated;
            mHudModel.SimMotivesChanged -= OnMotivesChanged;
            mHudModel.SimFavoritesChanged -= OnSimFavoritesChanged;
            mHudModel.TraitsChanged -= OnTraitsChanged;

            // While hidden no per-sim handlers are attached, so UpdateSim runs first to catch up
            // on anything missed before they are re-added.
            if (eventArgs.Visible)
            {
                UpdateSim(mHudModel.GetCurrentSimInfo());

                mHudModel.SimChanged += OnSimChanged;
                mHudModel.SimDaysPerAgingYearChanged +=
                    OnSimDaysPerAgingYearChanged;
                mHudModel.TraitUseUpdated += OnTraitUseUpdated;
                mHudModel.SimMotivesChanged += OnMotivesChanged;
                mHudModel.SimFavoritesChanged += OnSimFavoritesChanged;
                mHudModel.TraitsChanged += OnTraitsChanged;
            }
        }

        /// <summary>
        /// Chooses one of four icon sets, and each branch sets all eight icons. Robots get the
        /// robot gender icon. Babies and occults with ShowGenderIcon get the human gender icon plus
        /// the sign beside it. Pets get the pet gender icon with no sign, and everyone else, or no
        /// current sim, gets the plain sign. The robot test comes first, so it wins over the baby
        /// test.
        /// </summary>
        private void ShowGenderIcon()
        {
            SimInfo info = mHudModel.GetCurrentSimInfo();

            if (info != null)
            {
                if (info.OccultInfo.OccultType == OccultTypes.Robot)
                {
                    mMaleWinIcon.Visible = false;
                    mFemaleWinIcon.Visible = false;

                    mSignIconWGender.Visible = false;
                    mSignIcon.Visible = false;

                    mPetMaleWinIcon.Visible = false;
                    mPetFemaleWinIcon.Visible = false;
                    
                    mRobotMaleWinIcon.Visible = !info.mIsFemale;
                    mRobotFemaleWinIcon.Visible = info.mIsFemale;
                }
                else
                    if (mHudModel.SimAge ==
                        CASAgeGenderFlags.Baby || info.OccultInfo.ShowGenderIcon)
                    {
                        mMaleWinIcon.Visible = !info.mIsFemale;
                        mFemaleWinIcon.Visible = info.mIsFemale;

                        mSignIconWGender.Visible = true;
                        mSignIcon.Visible = false;

                        mPetMaleWinIcon.Visible = false;
                        mPetFemaleWinIcon.Visible = false;

                        mRobotMaleWinIcon.Visible = false;
                        mRobotFemaleWinIcon.Visible = false;
                    }
                    else if (info.mIsPet)
                    {
                        mMaleWinIcon.Visible = false;
                        mFemaleWinIcon.Visible = false;

                        mSignIconWGender.Visible = false;
                        mSignIcon.Visible = false;

                        mPetMaleWinIcon.Visible = !info.mIsFemale;
                        mPetFemaleWinIcon.Visible = info.mIsFemale;

                        mRobotMaleWinIcon.Visible = false;
                        mRobotFemaleWinIcon.Visible = false;
                    }
                    else
                    {
                        ShowZodiacIconOnly();
                    }
            }
            else
            {
                ShowZodiacIconOnly();
            }
        }

        /// <summary>
        /// Fallback state: only the standalone sign icon is visible and every gender icon is
        /// hidden.
        /// </summary>
        private void ShowZodiacIconOnly()
        {
            mMaleWinIcon.Visible = false;
            mFemaleWinIcon.Visible = false;

            mSignIconWGender.Visible = false;
            mSignIcon.Visible = true;

            mPetMaleWinIcon.Visible = false;
            mPetFemaleWinIcon.Visible = false;

            mRobotMaleWinIcon.Visible = false;
            mRobotFemaleWinIcon.Visible = false;
        }

        /// <summary>
        /// Maps an age flag to a localisation key and localises it by gender. Only Child varies by
        /// species, with horse, cat, dog and little dog getting their own keys. The switch matches
        /// single age values, so None or any other value yields an empty string. For example, Child
        /// with species Cat localises "UI/Feedback/CAS:Kitten".
        /// </summary>
        public static string AgeToText(CASAgeGenderFlags age,
            CASAgeGenderFlags species, bool isFemale)
        {
            string ageString = null;

            switch (age)
            {
                case CASAgeGenderFlags.Baby:
                    ageString = "UI/Feedback/CAS:Baby";
                    break;
                case CASAgeGenderFlags.Toddler:
                    ageString = "UI/Feedback/CAS:Toddler";
                    break;
                case CASAgeGenderFlags.Child:
                    switch (species)
                    {
                        case CASAgeGenderFlags.Horse:
                            ageString = "UI/Feedback/CAS:Foal";
                            break;

                        case CASAgeGenderFlags.Cat:
                            ageString = "UI/Feedback/CAS:Kitten";
                            break;

                        case CASAgeGenderFlags.Dog:
                        case CASAgeGenderFlags.LittleDog:
                            ageString = "UI/Feedback/CAS:Puppy";
                            break;

                        default:
                            ageString = "UI/Feedback/CAS:Child";
                            break;
                    }
                    break;
                case CASAgeGenderFlags.Teen:
                    ageString = "UI/Feedback/CAS:Teen";
                    break;
                case CASAgeGenderFlags.YoungAdult:
                    ageString = "UI/Feedback/CAS:YoungAdult";
                    break;
                case CASAgeGenderFlags.Adult:
                    ageString = "UI/Feedback/CAS:Adult";
                    break;
                case CASAgeGenderFlags.Elder:
                    ageString = "UI/Feedback/CAS:Elder";
                    break;
            }

            string localizedAge = string.Empty;

            if (ageString != null)
            {
                localizedAge = Responder.Instance.LocalizationModel.
                    LocalizeString(isFemale, ageString);
            }
            return localizedAge;
        }

        /// <summary>
        /// Rebuilds the favorites grid from two parallel model lists: the string at index i is the
        /// tooltip for the image at index i. Pets get an empty grid and a hidden title. Entries
        /// with a null string are skipped, and the image list is indexed by the same i.
        /// </summary>
        private void UpdateFavorites(SimInfo siminfo)
        {
            mFavoritesGrid.Clear();

            if (siminfo.mIsPet)
            {
                mFavoritesTitle.Visible = false;
                return;
            }
            mFavoritesTitle.Visible = true;

            List<string> favStrings = mHudModel.SimFavorites;
            List<UIImage> favImages = mHudModel.SimFavoritesImages;

            // A fresh instance of the entry layout is loaded for each favorite, and its window
            // with export ID 1 becomes the grid cell.
            ResourceKey fgwinKey =
                ResourceKey.CreateUILayoutKey("HUDSimologyPanelFavsEntry", 0);
            for (int i = 0; i < favStrings.Count; ++i)
            {
                if (favStrings[i] == null || favImages == null)
                {
                    continue;
                }
                Window fgwin =
                    UIManager.LoadLayout(fgwinKey).GetWindowByExportID(1) as
                        Window;

                if (fgwin != null)
                {
                    Window favImgWindow =
                        fgwin.GetChildByID(
                            (uint)ControlIDs.FavsIconEntry, true) as Window;

                    ImageDrawable imageDrawable =
                        favImgWindow.Drawable as ImageDrawable;

                    // Without an ImageDrawable the cell is still added, just with no image or
                    // tooltip.
                    if (imageDrawable != null)
                    {
                        imageDrawable.Image = favImages[i];


                        favImgWindow.TooltipText = favStrings[i];
                        favImgWindow.Invalidate();
                    }


                    ItemGridCellItem cellItem = new ItemGridCellItem(fgwin,
                        null);
                    mFavoritesGrid.AddItem(cellItem);

                    // Favorite cells carry no Tag, unlike trait cells, whose Tag
                    // CreateTraitTooltip reads.
                    fgwin.Tag = null;
                }
            }
        }

        /// <summary>
        /// Sets the bar and tooltip in one of four modes. On vacation it shows the floored trip day
        /// over max trip days: day 2.6 of 5 shows 2 of 5, with a tooltip built from 2 and 5.
        /// Otherwise, if daysTillAgeUp is at least 0 and below a nonzero daysRemainInAge, it shows
        /// floor(daysTillAgeUp) of daysRemainInAge. A negative value gives an empty 0-of-1 bar, and
        /// anything else gives a full 1-of-1 bar. RefreshBar applies the change.
        /// </summary>
        public void UpdateAgingBar()
        {
            float daysTillAgeUp = mHudModel.SimDaysTillAgeUp;
            float daysRemainInAge = mHudModel.SimDaysRemainingInAge;
            mTravelTimeText.Visible = false;

            if (GameUtils.IsOnVacation())
            {
                mTravelTimeText.Visible = true;
                daysTillAgeUp = mHudModel.CurrentTripDay;
                daysRemainInAge = mHudModel.MaxTripDays;
                mFillBarConrol.MaxValue = daysRemainInAge;
                mFillBarConrol.Value = (float)Math.Floor(daysTillAgeUp);

                mTooltipMask.TooltipText =
                    Responder.Instance.LocalizationModel.
                        LocalizeString("Ui/Tooltip/Hud/Simology/EP01:Days",
                                        (int)daysTillAgeUp,
                                        (int)daysRemainInAge);
            }
            else if (daysTillAgeUp >= 0 && daysRemainInAge != 0 &&
                daysTillAgeUp < daysRemainInAge)
            {
                mFillBarConrol.MaxValue = daysRemainInAge;
                mFillBarConrol.Value = (float)Math.Floor(daysTillAgeUp);

                mTooltipMask.TooltipText = mHudModel.DaysTillAgingUp;
            }
            else if (daysTillAgeUp < 0)
            {
                mFillBarConrol.MaxValue = 1;
                mFillBarConrol.Value = 0;

                mTooltipMask.TooltipText = mHudModel.DaysTillAgingUp;
            }
            else
            {
                mFillBarConrol.MaxValue = 1;
                mFillBarConrol.Value = 1;

                mTooltipMask.TooltipText = mHudModel.DaysTillAgingUp;
            }

            mFillBarConrol.RefreshBar();
        }

        /// <summary>
        /// Rebuilds the trait grid. The university graduate trait and the social group trait are
        /// added first when the model has them, then every other list entry. Those two kinds are
        /// skipped in the loop so neither appears twice. Robots use RobotChips instead of
        /// SimTraits, and a robot with no chip list shows the no-chips text, which is hidden at the
        /// start of every call.
        /// </summary>
        private void UpdateCurrentTraits(SimInfo sim)
        {
            mCurrentTraitsGrid.Clear();

            GetChildByID((uint)ControlIDs.NoTraitChipsText, true).Visible = false;
            if (mCurrentTraits != null)
            {
                mCurrentTraits.Clear();
            }

            if (sim != null)
            {
                if (sim.OccultInfo.OccultType == OccultTypes.Robot)
                {
                    mCurrentTraits = mHudModel.RobotChips;
                }
                else
                {
                    mCurrentTraits = mHudModel.SimTraits;
                }



                if (mCurrentTraits != null)
                {
                    ResourceKey traitWindowKey =
                        ResourceKey.CreateUILayoutKey
                            ("HUDSimologyPanelEntry", 0);

                    ITraitEntryInfo universityTrait =
                        mHudModel.SimUniversityGraduateTrait;

                    if (universityTrait != null)
                    {
                        AddTrait(sim, traitWindowKey, universityTrait);
                    }

                    ITraitEntryInfo socialGroupTrait =
                        mHudModel.SimSocialGroupTrait;

                    if (socialGroupTrait != null)
                    {
                        AddTrait(sim, traitWindowKey, socialGroupTrait);
                    }

                    foreach (ITraitEntryInfo curTrait in mCurrentTraits)
                    {
                        if (!mHudModel.IsUniversityGraduateTrait(curTrait) &&
                            !mHudModel.IsSocialGroupTrait(curTrait))
                        {
                            AddTrait(sim, traitWindowKey, curTrait);
                        }
                    }
                }
                else
                {
                    if (sim.OccultInfo.OccultType == OccultTypes.Robot)
                    {
                        GetChildByID((uint)ControlIDs.NoTraitChipsText, true).Visible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one grid cell from a fresh instance of the entry layout. The caption is localised
        /// by the sim's gender, and the icon comes from the trait's PieMenuKey. The button starts
        /// disabled so OnTraitUseUpdated can enable the trait in use. The trait is stored in Tag
        /// and as the cell's data for CreateTraitTooltip.
        /// </summary>
        private void AddTrait(SimInfo sim, ResourceKey layoutKey,
                              ITraitEntryInfo trait)
        {
            Window traitWindow =
                UIManager.LoadLayout(layoutKey).GetWindowByExportID(1) as
                    Window;
            ILocalizationModel localeModel =
                Responder.Instance.LocalizationModel;

            if (traitWindow != null)
            {
                Text traitText =
                    traitWindow.GetChildByID((uint)ControlIDs.TextTrait,
                                              true) as Text;

                traitText.Caption = localeModel.LocalizeString(
                                        sim.mIsFemale,
                                        trait.TraitNameInfo);


                Button traitButton =
                    traitWindow.GetChildByID((uint)ControlIDs.ButtonTrait,
                        true) as Button;

                MultiDrawable multiDrawable =
                    traitButton.Drawable as MultiDrawable;

                if (multiDrawable != null)
                {
                    // The trait icon goes into element 1 of the button's MultiDrawable. A button
                    // without a MultiDrawable keeps the icon from its layout.
                    IconDrawable iconDrawable = multiDrawable[1] as
                        IconDrawable;

                    iconDrawable.Image = UIManager.LoadUIImage(
                        trait.PieMenuKey);
                }
                traitButton.Invalidate();
                traitButton.Enabled = false;

                // At most one overlay is shown: reinforced takes priority over university
                // graduate, which takes priority over social group.
                if (mHudModel.IsTraitReinforced(trait))
                {
                    WindowBase overlayWindow =
                        traitWindow.GetChildByID(
                        (uint)ControlIDs.ReinforcedTraitOverlay, true);

                    overlayWindow.Visible = true;
                }
                else if (mHudModel.IsUniversityGraduateTrait(trait))
                {
                    WindowBase overlayWindow =
                        traitWindow.GetChildByID(
                        (uint)
                            ControlIDs.UniversityGraduateTraitOverlay, true);

                    overlayWindow.Visible = true;
                }
                else if (mHudModel.IsSocialGroupTrait(trait))
                {
                    WindowBase overlayWindow =
                        traitWindow.GetChildByID(
                        (uint)
                        ControlIDs.SocialGroupTraitOverlay, true);

                    overlayWindow.Visible = true;
                }
                traitWindow.Tag = trait;
                traitWindow.CreateTooltipCallbackFunction =
                    CreateTraitTooltip;

                ItemGridCellItem cellItem =
                    new ItemGridCellItem(traitWindow, trait);

                mCurrentTraitsGrid.AddItem(cellItem);
            }
        }

        /// <summary>
        /// Tooltip callback for trait cells. It reads the trait from the window's Tag and picks the
        /// slot kind, then places the tooltip's bottom-right corner at the grid's top-right corner
        /// in screen space. A grid corner at (500, 300) and a 200x120 tooltip give position (300,
        /// 180). Windows without a trait Tag get no tooltip.
        /// </summary>
        public Tooltip CreateTraitTooltip(Vector2 mousePosition,
            WindowBase parent, ref Vector2 tooltipPosition)
        {
            ITraitEntryInfo traitEntryInfo = parent.Tag as
                ITraitEntryInfo;
            if (traitEntryInfo != null)
            {
                TraitSlot slot = TraitSlot.Normal;

                if (mHudModel.IsUniversityGraduateTrait(traitEntryInfo))
                {
                    slot = TraitSlot.UniversityGraduate;
                }
                else if (mHudModel.IsSocialGroupTrait(traitEntryInfo))
                {
                    slot = TraitSlot.SocialGroup;
                }

                Tooltip tooltip = new CASTraitsTooltip(traitEntryInfo,
                    mHudModel.SimTraits,
                    mHudModel.GetSimDescription().IsFemale,
                    false, mHudModel.IsTraitReinforced(traitEntryInfo),
                    false, slot);

                tooltipPosition =
                    WindowToScreen(new Vector2(
                        mCurrentTraitsGrid.Area.BottomRight.x,
                        mCurrentTraitsGrid.Area.TopLeft.y));
                tooltipPosition.x -= tooltip.TooltipWindow.Area.Width;
                tooltipPosition.y -= tooltip.TooltipWindow.Area.Height;

                return tooltip;
            }
            return null;
        }

        /// <summary>
        /// Toggles Enabled on the trait button in grid cell (0, index); child ID 3 equals
        /// ControlIDs.ButtonTrait. A missing cell or button is ignored.
        /// </summary>
        private void UpdateActiveTraitWindow(int index, bool bActive)
        {
            Window cellWindow = mCurrentTraitsGrid.InternalGrid.GetCellWindow(0, index)
                as Window;
            if (cellWindow != null)
            {
                Button traitButton = cellWindow.GetChildByID(3, true)
                    as Button;
                if (traitButton != null)
                {
                    traitButton.Enabled = bActive;
                }
            }
        }

        /// <summary>
        /// Acts only for the current sim. The button is visible when the celebrity level is at
        /// least the model's lowest visible level, and the glow follows ShowCelebrityButtonGlow. A
        /// null or non-current info leaves both unchanged.
        /// </summary>
        private void UpdateCelebrity(SimInfo info)
        {
            if (info != null && info.mIsCurrent)
            {
                mCelebrityButton.Visible = info.mCelebrityLevel >=
                    mHudModel.LowestVisibleCelebrityLevel;

                if (mCelebrityButtonGlow != null)
                {
                    mCelebrityButtonGlow.Visible =
                        mHudModel.ShowCelebrityButtonGlow;
                }
            }
        }
    }
}
