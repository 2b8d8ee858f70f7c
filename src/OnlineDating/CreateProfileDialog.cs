/*
 * Edits a dating profile in place through a modal dialog, and also holds the static
 * profile-display code that the browse dialog reuses. The constructor draws the profile with
 * PopulateProfileWindow and copies its favorites, traits and body type into working fields. The
 * favorites popups, the trait picker and the body type combo then change only those fields. OnEnd
 * writes them back into the profile only when the accept button ends the dialog, and in that case
 * Show returns the same profile object; otherwise it returns null. Trait icons are drawn sorted by
 * localized name, using the static sIsStaticFemale flag that UpdateExternalGrid sets before each
 * sort.
 */
namespace Sims3.UI.OnlineDating {
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

    public class CreateProfileDialog : ModalDialog
    {
        private enum ControlIDs : int {
            // Favorites-specific control IDs.
            FavoritesItemThumbnail = 32,
            FavoritesItemText = 33,

            // Display control IDs.
            ButtonClose = 0xDF95000,
            ButtonAccept = 0xDC8E001,
            ButtonCancel = 0xDC8E002,
            TitleText = 0xDC8E004,
            ZodiacIcon = 0xDC8E005,
            NameText = 0xDC8E006,
            Thumbnail = 0xDC8E007,
            BodyTypeCombo = 0xDC8E008,
            FavoriteFoodButton = 0xDC8E010,
            FavoriteFoodWindow = 0xDC8E011,
            FavoriteFoodGrid = 0xDC8E012,
            FavoriteMusicButton = 0xDC8E013,
            FavoriteMusicWindow = 0xDC8E014,
            FavoriteMusicGrid = 0xDC8E015,
            FavoriteColorButton = 0xDC8E016,
            FavoriteColorWindow = 0xDC8E017,
            FavoriteColorGrid = 0xDC8E018,
            /// <summary>
            /// The five trait icon IDs are consecutive, so ExternalTraitIcon1 + i reaches slot i
            /// for i from 0 to 4.
            /// </summary>
            ExternalTraitIcon1 = 0xDC8E021,
            ExternalTraitIcon2 = 0xDC8E022,
            ExternalTraitIcon3 = 0xDC8E023,
            ExternalTraitIcon4 = 0xDC8E024,
            ExternalTraitIcon5 = 0xDC8E025
        }

        private const string kLayoutName = "CreateProfileDialog";
        private const int kWinExportID = 1;
        /// <summary>
        /// Matches the five trait icon slots, and is also the pick limit passed to the trait
        /// picker.
        /// </summary>
        private const int kMaxTraits = 5;

        /// <summary>
        /// The returned profile is the argument itself, already changed by OnEnd. Null means modal
        /// dialogs are disabled or the dialog closed through something other than accept, and in
        /// that case the argument is left unchanged.
        /// </summary>
        public static IDatingProfile Show(IDatingProfile profile, bool isCreate)
        {

                if (EnableModalDialogs)
                {
                        using (CreateProfileDialog dialog = new CreateProfileDialog(profile, isCreate))
                        {
                                dialog.StartModal();
                                if (dialog.mAccepted)
                                {
                                        return profile;
                                }
                        }
                }

                return null;
        }

        #region Private data

        /// <summary>
        /// Measures how long the cursor has been outside an open favorites popup. One watch serves
        /// all three popups; the buttons let only one of them be open at a time.
        /// </summary>
        private StopWatch mFavoritesStopwatch = StopWatch.Create(StopWatch.TickStyles.Seconds);

        /// <summary>
        /// Set only in OnEnd, for the accept button.
        /// </summary>
        private bool mAccepted;

        private Button mButtonFavoriteFood;
        private Button mButtonFavoriteMusic;
        private Button mButtonFavoriteColor;

        private Window mWindowFavoriteFood;
        private Window mWindowFavoriteMusic;
        private Window mWindowFavoriteColor;

        private ItemGrid mGridFavoriteFood;
        private ItemGrid mGridFavoriteMusic;
        private ItemGrid mGridFavoriteColor;

        private ComboBox mBodyTypeCombo;

        /// <summary>
        /// Working copies of the profile's choices; they reach the profile only in OnEnd.
        /// </summary>
        private FavoriteFoodType mFood;
        private FavoriteMusicType mMusic;
        private Color mColor;

        private List<ITraitEntryInfo> mTraits;
        private IDatingProfile mProfile;

        #endregion

        protected CreateProfileDialog(IDatingProfile profile, bool isCreate)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator)
        {
            if (mModalDialogWindow != null)
            {
                ILocalizationModel localizer = Responder.Instance.LocalizationModel;

                // Set up button callbacks.
                Button okButton = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.ButtonClose, false) as Button;
                // Close, accept and cancel are looked up without a deep search and may be missing.
                // Each one that is found ends the dialog with its own ID, and only accept commits.
                if (okButton != null)
                {
                        okButton.Click += OnButtonClick;
                }

                okButton = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.ButtonAccept, false) as Button;
                if (okButton != null)
                {
                        okButton.Click += OnButtonClick;
                }

                Button cancelButton = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.ButtonCancel, false) as Button;
                if (cancelButton != null)
                {
                        cancelButton.Click += OnButtonClick;
                }

                // In create mode the title keeps the layout's own caption.
                if (!isCreate)
                {
                    Text theTitle = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.TitleText, false) as Text;
                    theTitle.Caption = localizer.LocalizeString("Ui/Caption/CreateProfileDialog:ModifyTitle");
                }

                // Each trait slot button that is found opens the trait picker when clicked.
                for (int i = 0; i < kMaxTraits; i++)
                {
                    cancelButton = mModalDialogWindow.GetChildByID((uint)(CreateProfileDialog.ControlIDs.ExternalTraitIcon1 + i), true) as Button;
                    if (cancelButton != null)
                    {
                        cancelButton.TooltipText = localizer.LocalizeString("Ui/Caption/CAS/Traits:AddTraits");
                        cancelButton.Click += OnShowTraitsButtonClick;
                    }
                }

                // Populate UI information.
                PopulateProfileWindow(mModalDialogWindow, profile);

                // The display above is drawn from the profile itself; from here on, edits go to
                // these fields. The traits list is a new list, so picker results never change
                // profile.Traits before accept.
                mProfile = profile;
                mFood = profile.FavoriteFood;
                mMusic = profile.FavoriteMusic;
                mColor = profile.FavoriteColor;
                mTraits = new List<ITraitEntryInfo>(profile.Traits);
                mBodyTypeCombo = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.BodyTypeCombo, true) as ComboBox;
                mBodyTypeCombo.ValueList.Clear();
                // Entries follow enum order with each value as its tag, and the entry equal to the
                // profile's body type is selected. If the profile's value is the third member, the
                // selection becomes 3 - 1 = 2. OnEnd reads the tag at that index back.
                foreach (DatingBodyTypes val in Enum.GetValues(typeof (DatingBodyTypes)))
                {
                    mBodyTypeCombo.ValueList.Add(localizer.LocalizeString(mProfile.IsFemale, "Ui/Caption/CreateProfileDialog:" + val.ToString()), val);
                    if (val == mProfile.BodyType)
                    {
                        mBodyTypeCombo.CurrentSelection = (uint) (mBodyTypeCombo.ValueList.Count - 1);
                    }
                }

                // Init faves.
                InitFavorites();

                mModalDialogWindow.CenterInParent();
                // Default result selection
                OkayID = (uint)CreateProfileDialog.ControlIDs.ButtonAccept;
                CancelID = (uint)CreateProfileDialog.ControlIDs.ButtonCancel;
                SelectedID = (uint)CreateProfileDialog.ControlIDs.ButtonAccept;
            }
        }

        /// <summary>
        /// Wires the three favorites buttons, their popup windows and the grids inside them. It
        /// needs mModalDialogWindow, so it runs only from the constructor's non-null branch.
        /// </summary>
        private void InitFavorites()
        {
            // Set up the button callbacks.
            mButtonFavoriteFood = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteFoodButton, true) as Button;
            mButtonFavoriteFood.Click += OnFavoritesClick;

            mButtonFavoriteMusic = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteMusicButton, true) as Button;
            mButtonFavoriteMusic.Click += OnFavoritesClick;

            mButtonFavoriteColor = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteColorButton, true) as Button;
            mButtonFavoriteColor.Click += OnFavoritesClick;

            // Set up the window visibility change callbacks.
            mWindowFavoriteFood = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteFoodWindow, true) as Window;
            mWindowFavoriteFood.VisibilityChange += OnFavoritesVisibilityChange;

            mWindowFavoriteMusic = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteMusicWindow, true) as Window;
            mWindowFavoriteMusic.VisibilityChange += OnFavoritesVisibilityChange;

            mWindowFavoriteColor = mModalDialogWindow.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteColorWindow, true) as Window;
            mWindowFavoriteColor.VisibilityChange += OnFavoritesVisibilityChange;

            mGridFavoriteFood = mWindowFavoriteFood.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteFoodGrid, true) as ItemGrid;
            mGridFavoriteMusic = mWindowFavoriteMusic.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteMusicGrid, true) as ItemGrid;
            mGridFavoriteColor = mWindowFavoriteColor.GetChildByID((uint)CreateProfileDialog.ControlIDs.FavoriteColorGrid, true) as ItemGrid;
            mGridFavoriteFood.ItemClicked += OnGridItemClicked;
            mGridFavoriteMusic.ItemClicked += OnGridItemClicked;
            mGridFavoriteColor.ItemClicked += OnGridItemClicked;
        }

        /// <summary>
        /// Shared with the browse dialog, so it takes the root window and the profile as arguments
        /// and uses no instance state. It draws stored profile values, not a dialog's unsaved
        /// edits, and ends by redrawing the trait slots, which also sets sIsStaticFemale.
        /// </summary>
        internal static void PopulateProfileWindow(WindowBase baseWindow, IDatingProfile profile)
        {
            Text nameText = baseWindow.GetChildByID((uint) CreateProfileDialog.ControlIDs.NameText, true) as Text;
            nameText.Caption = profile.LocalizedName;

            Window thumbWindow = baseWindow.GetChildByID((uint) CreateProfileDialog.ControlIDs.Thumbnail, true) as Window;
            ImageDrawable thumbDrawable = thumbWindow.Drawable as ImageDrawable;
            if (thumbDrawable != null)
            {
                ThumbnailKey key = profile.ThumbKey;
                key.mSize = ThumbnailSize.ExtraLarge;
                thumbDrawable.Image = UIUtils.GetUIImageFromThumbnailKey(key);
                thumbWindow.Invalidate();
            }

            Window zodiacWindow = baseWindow.GetChildByID((uint) CreateProfileDialog.ControlIDs.ZodiacIcon, true) as Window;
            // The zodiac sign's enum name is appended both to the tooltip key and to the "sign_"
            // PNG name used for the icon.
            zodiacWindow.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/KnownInfoDialog:" + profile.ZodiacSign.ToString());
            IconDrawable zodiacDrawable = zodiacWindow.Drawable as IconDrawable;
            if (zodiacDrawable != null)
            {
                ResourceKey signKey = ResourceKey.CreatePNGKey("sign_" + profile.ZodiacSign.ToString(), 0);
                zodiacDrawable.Image = UIManager.LoadUIImage(signKey);
                zodiacWindow.Invalidate();
            }

            Button foodButton = baseWindow.GetChildByID((uint) CreateProfileDialog.ControlIDs.FavoriteFoodButton, true) as Button;
            Button musicButton = baseWindow.GetChildByID((uint) CreateProfileDialog.ControlIDs.FavoriteMusicButton, true) as Button;
            Button colorButton = baseWindow.GetChildByID((uint) CreateProfileDialog.ControlIDs.FavoriteColorButton, true) as Button;
            CASCharacter.UpdateFavoritesButtons(foodButton, profile.FavoriteFood, musicButton, profile.FavoriteMusic, colorButton, profile.FavoriteColor, profile.IsVegetarian);

            UpdateExternalGrid(baseWindow, profile.IsFemale, profile.Traits);
        }

        /// <summary>
        /// Draws slot index from trait, or empties the slot when trait is null. The icon lives in
        /// layer 1 of the button's MultiDrawable.
        /// </summary>
        private static void UpdateExternalTraitIcon(int index, ITraitEntryInfo trait, WindowBase window, bool isFemale)
        {
            Button traitBtn = window.GetChildByID((uint)(CreateProfileDialog.ControlIDs.ExternalTraitIcon1 + index), true) as Button;
            if (traitBtn != null)
            {
                MultiDrawable temp = traitBtn.Drawable as MultiDrawable;
                IconDrawable traitIcon = temp[(uint)1] as IconDrawable;
                if (traitIcon != null)
                {
                    traitIcon.Image = (trait == null) ? null : CASCharacter.GetTraitIcon(trait);
                    traitBtn.Invalidate();
                }

                // The tag is set even for an empty slot, but the tooltip callback is installed
                // only for a real trait.
                traitBtn.Tag = new TraitEntryInfoGenderPair(trait, isFemale);
                if (trait == null)
                {
                    traitBtn.CreateTooltipCallbackFunction = null;
                }
                else
                {
                    traitBtn.CreateTooltipCallbackFunction = CreateExternalTraitsTooltip;
                }
            }
        }

        /// <summary>
        /// Boxed into a trait button's Tag so the tooltip callback, which receives only the button,
        /// can recover both the trait and the gender to describe it for.
        /// </summary>
        private struct TraitEntryInfoGenderPair
        {
            public ITraitEntryInfo TraitEntryInfo;
            public bool IsFemale;

            public TraitEntryInfoGenderPair(ITraitEntryInfo info, bool isFemale)
            {
                TraitEntryInfo = info;
                IsFemale = isFemale;
            }
        }

        /// <summary>
        /// Gender used by CompareTraits. It has to be static because a Comparison receives only the
        /// two traits, so UpdateExternalGrid sets it right before each sort.
        /// </summary>
        static bool sIsStaticFemale;

        /// <summary>
        /// Orders traits by their names localized for sIsStaticFemale, using culture-sensitive
        /// string comparison.
        /// </summary>
        internal static int CompareTraits(ITraitEntryInfo traitA, ITraitEntryInfo traitB)
        {
            string a = Responder.Instance.LocalizationModel.LocalizeString(
                sIsStaticFemale, traitA.TraitNameInfo, new object[0]);
            string b = Responder.Instance.LocalizationModel.LocalizeString(
                sIsStaticFemale, traitB.TraitNameInfo, new object[0]);
            return a.CompareTo(b);
        }

        /// <summary>
        /// Sorts a copy, so the caller's list keeps its order. With 3 traits, slots 0 to 2 get them
        /// in name order, and slots 3 and 4 are emptied.
        /// </summary>
        private static void UpdateExternalGrid(WindowBase window, bool isFemale, List<ITraitEntryInfo> traits)
        {
            sIsStaticFemale = isFemale;
            List<ITraitEntryInfo> sortedTraits = new List<ITraitEntryInfo>(traits);
            sortedTraits.Sort(CompareTraits);

            int count = 0;
            foreach (ITraitEntryInfo trait in sortedTraits)
            {
                CreateProfileDialog.UpdateExternalTraitIcon(count, trait, window, isFemale);
                count++;
            }

            for (int i = count; i < kMaxTraits; i++)
            {
                CreateProfileDialog.UpdateExternalTraitIcon(i, null, window, isFemale);
            }
        }

        private void UpdateFavoritesButtons()
        {
            CASCharacter.UpdateFavoritesButtons(mButtonFavoriteFood, mFood, mButtonFavoriteMusic, mMusic, mButtonFavoriteColor, mColor, mProfile.IsVegetarian);
        }

        /// <summary>
        /// Places the tooltip at the button's top-right corner, converted to screen space through
        /// the button's parent. It returns null, and so shows no tooltip, when the tag is not a
        /// trait pair.
        /// </summary>
        private static Tooltip CreateExternalTraitsTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
        {
            tooltipPosition = new Vector2(parent.Area.BottomRight.x, parent.Area.TopLeft.y);
            tooltipPosition = parent.Parent.WindowToScreen(tooltipPosition);

            if (parent.Tag is TraitEntryInfoGenderPair)
            {
                TraitEntryInfoGenderPair info = (TraitEntryInfoGenderPair)parent.Tag;
                return new CASTraitsTooltip(info.TraitEntryInfo, new List<ITraitEntryInfo>(), info.IsFemale, false);
            }

            return null;
        }

        /// <summary>
        /// The picker is not opened inside the click handler; instead, a one-shot task added to the
        /// simulator runs ShowTraitsDialogTask.
        /// </summary>
        private void OnShowTraitsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowTraitsDialogTask));
        }

        private void ShowTraitsDialogTask()
        {
            ICASModel casModel = Responder.Instance.CASModel;

            // The current traits are keyed by GUID. Dictionary.Add throws on a repeated key, so
            // mTraits must not hold the same trait twice.
            Dictionary<ulong, ITraitEntryInfo> excludedTraits = new Dictionary<ulong, ITraitEntryInfo>();
            foreach (ITraitEntryInfo info in this.mTraits)
            {
                excludedTraits.Add(info.TraitGuid, info);
            }

            List<ITraitEntryInfo> availableTraits = new List<ITraitEntryInfo>();
            // Only traits valid for the profile's age as a human are offered.
            CASAGSAvailabilityFlags availability = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(mProfile.Age | CASAgeGenderFlags.Human);

            foreach (ITraitEntryInfo aTrait in casModel.GetDictionaryTraits())
            {
                if (aTrait.TraitValidForAgeSpecies(availability))
                {
                    availableTraits.Add(aTrait);
                }
            }

            List<ITraitEntryInfo> traitChoices = null;
            traitChoices = TraitsPickerDialog.Show(mProfile.Age, CASAgeGenderFlags.Human, mProfile.ThumbKey, mProfile.LocalizedName, string.Empty, mProfile.IsFemale, kMaxTraits, excludedTraits, availableTraits, null, true, false, true, 0, false, 0, true, TraitSlot.Normal);
            // The picker's result replaces the working list, and a null result empties it. The
            // slots are then redrawn from the working list.
            if (traitChoices != null)
            {
                mTraits = traitChoices;
            }
            else
            {
                mTraits.Clear();
            }

            UpdateExternalGrid(mModalDialogWindow, mProfile.IsFemale, mTraits);         
        }


        /// <summary>
        /// Toggles the popup whose button was clicked and hides the other two. For example, with
        /// food open, clicking music hides food and shows music, and clicking food again hides
        /// food.
        /// </summary>
        private void OnFavoritesClick(WindowBase sender, UIButtonClickEventArgs args)
        {
                mWindowFavoriteFood.Visible = sender.ID == (uint) CreateProfileDialog.ControlIDs.FavoriteFoodButton && !mWindowFavoriteFood.Visible;
                mWindowFavoriteMusic.Visible = sender.ID == (uint) CreateProfileDialog.ControlIDs.FavoriteMusicButton && !mWindowFavoriteMusic.Visible;
                mWindowFavoriteColor.Visible = sender.ID == (uint) CreateProfileDialog.ControlIDs.FavoriteColorButton && !mWindowFavoriteColor.Visible;
        }

        /// <summary>
        /// Showing a popup hooks the auto-hide tick and refills its grid with the current working
        /// choices; hiding the popup unhooks the tick.
        /// </summary>
        private void OnFavoritesVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs args)
        {
                if (args.Visible)
                {
                        sender.Tick += OnFavoritesVisibilityTick;

                        // The sender's ID is cast back to the enum to tell which popup changed.
                        switch ((CreateProfileDialog.ControlIDs) (int) sender.ID)
                        {
                            case CreateProfileDialog.ControlIDs.FavoriteFoodWindow:
                                Array food = CASCharacter.GetInstalledFavoriteFoodList();
                                CASCharacter.PopulateFavoritesGrid(mGridFavoriteFood, food, 0, food.Length, mFood, mMusic, mColor, mProfile.IsVegetarian);
                                break;
                            case CreateProfileDialog.ControlIDs.FavoriteMusicWindow:
                                Array music = CASCharacter.GetInstalledFavoriteMusicList();
                                CASCharacter.PopulateFavoritesGrid(mGridFavoriteMusic, music, 0, music.Length, mFood, mMusic, mColor, mProfile.IsVegetarian);
                                break;
                            case CreateProfileDialog.ControlIDs.FavoriteColorWindow:
                                CASCharacter.PopulateFavoritesGrid(mGridFavoriteColor, CASCharacter.kColors, 0, CASCharacter.kColors.Length, mFood, mMusic, mColor, mProfile.IsVegetarian);
                                break;
                        }
                }
                else
                {
                        sender.Tick -= OnFavoritesVisibilityTick;
                }
        }

        /// <summary>
        /// The stopwatch stops while the cursor is over the popup and restarts when the cursor
        /// leaves. Once it has run more than CASCharacter.kFavoritesVisibilityDelay seconds, the
        /// popup hides, which fires the visibility change that removes this handler.
        /// </summary>
        private void OnFavoritesVisibilityTick(WindowBase sender, UIEventArgs args)
        {
            Vector2 cPos = UIManager.GetCursorPosition();
            // The popup's Area is in its parent's coordinates, so the cursor is converted into
            // that space before the test.
            cPos = sender.Parent.ScreenToWindow(cPos);

            if (sender.Area.Contains(cPos))
            {
                mFavoritesStopwatch.Stop();
            }
            else if (!mFavoritesStopwatch.IsRunning())
            {
                    mFavoritesStopwatch.Restart();
            }

            if (mFavoritesStopwatch.IsRunning() && mFavoritesStopwatch.GetElapsedTimeFloat() > CASCharacter.kFavoritesVisibilityDelay)
            {
                    sender.Visible = false;
                    mFavoritesStopwatch.Stop();
            }
        }

        /// <summary>
        /// The cell tag's type tells which grid was clicked. The choice goes into the working field
        /// and its popup closes, while the buttons are redrawn and the click sound plays for any
        /// cell.
        /// </summary>
        private void OnGridItemClicked(ItemGrid sender, ItemGridCellClickEvent eventArgs)
        {
            if (eventArgs.mTag is FavoriteFoodType)
            {
                mFood = (FavoriteFoodType)eventArgs.mTag;
                mWindowFavoriteFood.Visible = false;
            }
            else if (eventArgs.mTag is FavoriteMusicType)
            {
                mMusic = (FavoriteMusicType)eventArgs.mTag;
                mWindowFavoriteMusic.Visible = false;
            }
                    else if (eventArgs.mTag is CASCharacter.NameColorPair)
            {
                CASCharacter.NameColorPair entry = eventArgs.mTag as CASCharacter.NameColorPair;
                mColor = entry.mColor;
                mWindowFavoriteColor.Visible = false;
            }

            UpdateFavoritesButtons();
            Audio.StartSound("ui_tertiary_button");
        }

        private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
                    eventArgs.Handled = true;
                    EndDialog(eventArgs.ButtonID);
        }

        /// <summary>
        /// Every end closes the dialog. Only the accept button marks the dialog accepted and copies
        /// the working values in, replacing the contents of the profile's existing traits list
        /// rather than the list itself.
        /// </summary>
        protected override bool OnEnd(uint controlID)
        {
            if (controlID == OkayID)
            {
                mAccepted = true;
                mProfile.FavoriteColor = mColor;
                mProfile.FavoriteFood = mFood;
                mProfile.FavoriteMusic = mMusic;
                mProfile.BodyType = (DatingBodyTypes) mBodyTypeCombo.EntryTags[(int) mBodyTypeCombo.CurrentSelection];
                mProfile.Traits.Clear();
                mProfile.Traits.AddRange(mTraits);
            }

            return true;
        }
    }
}
