using System;
using System.Collections.Generic;

using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI
{
    public class TraitsPickerDialog : ModalDialog	
    {
        #region Variables/Enum/Const
             
        protected const string kLayoutName = "TraitsPicker";
        const int kWinExportID = 0x00000001;

        /// <summary>
        /// The number of traits to display before scrolling should be available.
        /// </summary>
        const int kVisibleAppliedTraits = 5;

        Sims3.SimIFace.Color kTraitAvailableTextColor = new Sims3.SimIFace.Color(0xFF163996);
        Sims3.SimIFace.Color kTraitUnavailableTextColor = new Sims3.SimIFace.Color(150, 150, 150);

        /// <summary>
        /// A static reference to this dialog instance
        /// </summary>
        static TraitsPickerDialog sDialog = null;

        /// <summary>
        /// Grid of traits traits from which to pick.
        /// </summary>
        ItemGrid mCurrentTraitsItemGrid;
        /// <summary>
        /// Possible Trait List.
        /// </summary>
        ItemGrid mAvailableTraitsItemGrid;
        /// <summary>
        /// Add trait button.
        /// </summary>
        Button mAddTraitButton;
        /// <summary>
        /// Remove trait button.
        /// </summary>
        Button mRemoveTraitButton;

        Window mAvailableTraitsBGWindow;
        Window mAppliedTraitsBGWindow;

        CASAgeGenderFlags mAge, mSpecies;

        bool mIsFemale;

        Sims3.UI.CAS.TraitGroup mCurrentFilter;
        int mSelectedIndex;
        int mMaxTraits;
        int mNumDefaultVisibleAvailableTraits;
        int mLifetimeTraitCost;

        bool mbCanChangeCurrentTraits;
        bool mbInCAS;

        Dictionary<ulong, ITraitEntryInfo> mCurrentTraits;
        Dictionary<ulong, ITraitEntryInfo> mOtherTraits;
        List<ITraitEntryInfo> mAvailableTraits;

        bool mAllowConflicting;
        Sims3.UI.CAS.TraitSlot mTraitSlot;

        List<ITraitEntryInfo> mAddedTraits;

        #region Resource IDs
        enum ControlIDs : uint
        {
            TraitEntryIcon = 32,
            TraitEntryText = 34,

            TextSimNameID = 2,
            Unused = 3,
            AppliedTraitsItemGridID = 4,
            EraseTraitButtonID = 5,
            AddTraitButtonID = 6,
            AvailableTraitsItemGridID = 7,
            ButtonSortAll = 8,
            ButtonSortIntellect = 9,
            ButtonSortSocial = 10,
            ButtonSortPhysical = 11,
            ButtonCancelID = 12,
            ButtonOkID = 13,
            ButtonSortLifestyle = 14,
            WindowSimIcon = 15,
            ButtonRandomize = 16,
            TopPortionWindow = 0x7000102,           
            AvailableTraitsBGWindow = 0x7000103,
            AppliedTraitsBGWindow = 0x7000104,

            AppliedTraitsBGWindowUniversityGraduate = 0xE57AE60,
            AppliedTraitsBGWindowSocialGroup = 0xE57AE70,
        };       
        #endregion
        #endregion
       
        #region Public Methods

        /// <summary>
        /// Displays the Traits picker Dialog and returns a list of selected traits.  This
        /// call is blocking and so will not return until the dialog has been dismissed.
        /// </summary>
        /// <param name="simDesc">The sim description from which to get the first and last name, IsFemale and Traits values.</param>
        /// <param name="maxTraitsForAge">The maximum number of traits this age can have.</param>
        /// <param name="currentTraits">A dictionary of all currently traits.</param>
        /// <param name="possibleTraits">A list of All traits available for this sim description.</param>
        /// <param name="otherTraits">A dictionary of all the other traits.</param>
        /// <param name="bAllowChangeCurrent">Are the current traits editable</param>
        /// <param name="bInCAS">Is this CAS</param>
        /// <param name="center">True to center this dialog in the parent screen, False otherwise.</param>
        /// <param name="isNewborn"></param>
        /// <returns>
        /// A list of TraitIDs for each trait selected or null if the dialog was cancelled.
        /// </returns>
        public static List<ulong> Show(Sims3.UI.CAS.ISimDescription simDesc, int maxTraitsForAge, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> possibleTraits, Dictionary<ulong, ITraitEntryInfo> otherTraits, bool bAllowChangeCurrent, bool bInCAS, bool center, bool isNewborn)
        {
            return Show(simDesc, maxTraitsForAge, currentTraits, possibleTraits, otherTraits, bAllowChangeCurrent, bInCAS, center, 0, isNewborn);
        }

        /// <summary>
        /// Displays the Traits picker Dialog and returns a list of selected traits.  This
        /// call is blocking and so will not return until the dialog has been dismissed.
        /// </summary>
        /// <param name="simDesc">The sim description from which to get the first and last name, IsFemale and Traits values.</param>
        /// <param name="maxTraitsForAge">The maximum number of traits this age can have.</param>
        /// <param name="currentTraits">A dictionary of all currently traits.</param>
        /// <param name="possibleTraits">A list of All traits available for this sim description.</param>
        /// <param name="otherTraits">A dictionary of all the other traits.</param>
        /// <param name="bAllowChangeCurrent">Are the current traits editable</param>
        /// <param name="bInCAS">Is this CAS</param>
        /// <param name="center">True to center this dialog in the parent screen, False otherwise.</param>
        /// <param name="traitCost">Cost to add trait</param>
        /// <param name="isNewborn">if new born, don't use sim's picture</param>
        /// <returns>
        /// A list of TraitIDs for each trait selected or null if the dialog was cancelled.
        /// </returns>
        public static List<ulong> Show(Sims3.UI.CAS.ISimDescription simDesc, int maxTraitsForAge, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> possibleTraits, Dictionary<ulong, ITraitEntryInfo> otherTraits, bool bAllowChangeCurrent, bool bInCAS, bool center, int traitCost, bool isNewborn)
        {
            return Show(simDesc, maxTraitsForAge, currentTraits, possibleTraits, otherTraits, bAllowChangeCurrent, bInCAS, center, traitCost, isNewborn, 0, false, Sims3.UI.CAS.TraitSlot.Normal);
        }

        /// <summary>
        /// Displays the Traits picker Dialog and returns a list of selected traits.  This
        /// call is blocking and so will not return until the dialog has been dismissed.
        /// </summary>
        /// <param name="simDesc">The sim description from which to get the first and last name, IsFemale and Traits values.</param>
        /// <param name="maxTraitsForAge">The maximum number of traits this age can have.</param>
        /// <param name="currentTraits">A dictionary of all currently traits.</param>
        /// <param name="possibleTraits">A list of All traits available for this sim description.</param>
        /// <param name="otherTraits">A dictionary of all the other traits.</param>
        /// <param name="bAllowChangeCurrent">Are the current traits editable</param>
        /// <param name="bInCAS">Is this CAS</param>
        /// <param name="center">True to center this dialog in the parent screen, False otherwise.</param>
        /// <param name="traitCost">Cost to add trait</param>
        /// <param name="isNewborn">if new born, don't use sim's picture</param>
        /// <param name="numAvailable">How many traits will be available to this sim</param>
        /// <param name="allowConflicting">allows conflicting traits</param>
        /// <param name="traitSlot">slot we're testing traits for</param>
        /// <returns>
        /// A list of TraitIDs for each trait selected or null if the dialog was cancelled.
        /// </returns>
        public static List<ulong> Show(Sims3.UI.CAS.ISimDescription simDesc, int maxTraitsForAge, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> possibleTraits, Dictionary<ulong, ITraitEntryInfo> otherTraits, bool bAllowChangeCurrent, bool bInCAS, bool center, int traitCost, bool isNewborn, int numAvailable, bool allowConflicting, Sims3.UI.CAS.TraitSlot traitSlot)
        {
            // Only one picker may be open at a time. A nested or repeated call returns null, the
            // same as a cancel. sDialog is cleared after the modal loop so the next call can open.
            if (EnableModalDialogs && sDialog == null)
            {
                if (simDesc != null)
                {
                    sDialog = new TraitsPickerDialog(simDesc, maxTraitsForAge, currentTraits, possibleTraits, otherTraits, bAllowChangeCurrent, bInCAS, center, isNewborn, numAvailable, allowConflicting, traitSlot);
                    sDialog.mLifetimeTraitCost = traitCost;

                    sDialog.StartModal();

                    List<ulong> result = null;
                    // An empty selection is reported as null, so callers cannot tell "nothing
                    // chosen" apart from a cancel.
                    if (sDialog.Result != null && sDialog.Result.Count > 0)
                    {
                        result = new List<ulong>(sDialog.Result.Count);
                        for (int i = 0; i < sDialog.Result.Count; ++i)
                        {
                            result.Add(sDialog.Result[i].TraitGuid);
                        }
                    }
                    sDialog = null;
                    return result;
                }
            }
            return null;
        }

        /// <summary>
        /// Displays the Traits picker Dialog and returns a list of selected traits.  This
        /// call is blocking and so will not return until the dialog has been dismissed.
        /// </summary>
        /// <param name="age">age of sim</param>
        /// <param name="species">species of sim</param>
        /// <param name="thumbKey">thumbnail key of sim</param>
        /// <param name="firstName">first name of sim</param>
        /// <param name="lastName">last name of sim</param>
        /// <param name="isFemale">gender of sim</param>
        /// <param name="maxTraitsForAge">The maximum number of traits this age can have.</param>
        /// <param name="currentTraits">A dictionary of all currently traits.</param>
        /// <param name="possibleTraits">A list of All traits available for this sim description.</param>
        /// <param name="otherTraits">A dictionary of all the other traits.</param>
        /// <param name="bAllowChangeCurrent">Are the current traits editable</param>
        /// <param name="bInCAS">Is this CAS</param>
        /// <param name="center">True to center this dialog in the parent screen, False otherwise.</param>
        /// <param name="traitCost">Cost to add trait</param>
        /// <param name="isNewborn">if new born, don't use sim's picture</param>
        /// <param name="numAvailable">How many traits will be available to this sim</param>
        /// <param name="allowConflicting">allows conflicting traits</param>
        /// <returns>
        /// A list of TraitIDs for each trait selected or null if the dialog was cancelled.
        /// </returns>
        public static List<ITraitEntryInfo> Show(CASAgeGenderFlags age, CASAgeGenderFlags species, ThumbnailKey thumbKey, string firstName, string lastName, bool isFemale, int maxTraitsForAge, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> possibleTraits, Dictionary<ulong, ITraitEntryInfo> otherTraits, bool bAllowChangeCurrent, bool bInCAS, bool center, int traitCost, bool isNewborn, int numAvailable, bool allowConflicting, Sims3.UI.CAS.TraitSlot traitSlot)
        {
            if (EnableModalDialogs && sDialog == null)
            {
                sDialog = new TraitsPickerDialog(age, species, thumbKey, firstName, lastName, isFemale, maxTraitsForAge, currentTraits, possibleTraits, otherTraits, bAllowChangeCurrent, bInCAS, center, isNewborn, numAvailable, allowConflicting, traitSlot);
                sDialog.mLifetimeTraitCost = traitCost;

                sDialog.StartModal();

                List<ITraitEntryInfo> result = null;
                if (sDialog.Result != null && sDialog.Result.Count > 0)
                {
                    result = new List<ITraitEntryInfo>(sDialog.Result);
                }

                sDialog = null;
                return result;
            }
            return null;
        }
        #endregion

        #region Protected Methods

        #endregion

        #region Private Properties and Methods

        public List<ITraitEntryInfo> Result
        {
            get { return mAddedTraits; }
        }

        /// <summary>
        /// List of traits that will be on the sim if they take the current state of the dialog.
        /// </summary>
        private List<ITraitEntryInfo> CurrentAndAddedTraits
        {
            get
            {
                // Editable or CAS traits already sit in mAddedTraits, so only the other-age traits
                // are added to them. In the fixed case, current, added and other traits are all
                // combined. This list feeds the conflict check and the tooltips.
                if ((mbInCAS || mbCanChangeCurrentTraits))
                {
                    if (mOtherTraits != null)
                    {
                        List<ITraitEntryInfo> tmpTraits = new List<ITraitEntryInfo>(mOtherTraits.Values);
                        tmpTraits.AddRange(mAddedTraits);
                        return tmpTraits;
                    }
                    else
                    {
                        return mAddedTraits;
                    }
                }
                else
                {
                    List<ITraitEntryInfo> tmpTraits = new List<ITraitEntryInfo>(mCurrentTraits.Values);
                    tmpTraits.AddRange(mAddedTraits);
                    if (mOtherTraits != null)
                    {
                        tmpTraits.AddRange(mOtherTraits.Values);
                    }
                    return tmpTraits;
                }
            }
        }


        /// <summary>
        /// Constructor for Traits Picker Dialog.
        /// </summary>
        /// <param name="simDesc">
        /// A reference to a SimDescription to query for various properties
        /// such as firstname, lastname, traits, IsFemale.
        /// </param>
        /// <param name="maxTraitsForAge">The maximum number of traits this age can have.</param>
        /// <param name="currentTraits">A list of traits that the sim currently has.</param>
        /// <param name="possibleTraits">possibleTraits ALL of the traits that this sim can have.</param>
        /// <param name="otherTraits">A list of traits that are focused on other ages that can't be changed here, but should be acknoledged for conflicting traits.</param>
        /// <param name="bAllowCurrentTraitChange">True to allow the current traits to be edited.</param>
        /// <param name="bInCAS">True if this is CAS.</param>
        /// <param name="center">True to center this dialog in the parent screen, False otherwise.</param>
        public TraitsPickerDialog(Sims3.UI.CAS.ISimDescription simDesc, int maxTraitsForAge, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> possibleTraits, Dictionary<ulong, ITraitEntryInfo> otherTraits, bool bAllowCurrentTraitChange, bool bInCAS, bool center, bool isNewborn)
            : this(simDesc.Age, simDesc.Species, simDesc.GetThumbnailKey(ThumbnailSize.Large, 0), simDesc.FirstName, simDesc.LastName, simDesc.IsFemale, maxTraitsForAge, 
            currentTraits, possibleTraits, otherTraits, bAllowCurrentTraitChange, bInCAS, center, isNewborn, 0, false, Sims3.UI.CAS.TraitSlot.Normal)
        {
            
        }

        /// <summary>
        /// Constructor for Traits Picker Dialog.
        /// </summary>
        /// <param name="simDesc">
        /// A reference to a SimDescription to query for various properties
        /// such as firstname, lastname, traits, IsFemale.
        /// </param>
        /// <param name="maxTraitsForAge">The maximum number of traits this age can have.</param>
        /// <param name="currentTraits">A list of traits that the sim currently has.</param>
        /// <param name="possibleTraits">possibleTraits ALL of the traits that this sim can have.</param>
        /// <param name="otherTraits">A list of traits that are focused on other ages that can't be changed here, but should be acknoledged for conflicting traits.</param>
        /// <param name="bAllowCurrentTraitChange">True to allow the current traits to be edited.</param>
        /// <param name="bInCAS">True if this is CAS.</param>
        /// <param name="center">True to center this dialog in the parent screen, False otherwise.</param>
        /// <param name="isNewborn">True if sim is a newborn, then don't use sim's picture.</param>
        /// <param name="numAvailable">How many traits will be available to this sim</param>
        /// <param name="allowConflicting">allows conflicting traits</param>
        public TraitsPickerDialog(Sims3.UI.CAS.ISimDescription simDesc, int maxTraitsForAge, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> possibleTraits, Dictionary<ulong, ITraitEntryInfo> otherTraits, bool bAllowCurrentTraitChange, bool bInCAS, bool center, bool isNewborn, int numAvailable, bool allowConflicting, Sims3.UI.CAS.TraitSlot traitSlot)
            : this(simDesc.Age, simDesc.Species, simDesc.GetThumbnailKey(ThumbnailSize.Large, 0), simDesc.FirstName, simDesc.LastName, simDesc.IsFemale, maxTraitsForAge,
            currentTraits, possibleTraits, otherTraits, bAllowCurrentTraitChange, bInCAS, center, isNewborn, numAvailable, allowConflicting, traitSlot)
        {

        }

        /// <summary>
        /// Constructor for Traits Picker Dialog.
        /// </summary>
        /// <param name="age">age of sim</param>
        /// <param name="species">species of sim</param>
        /// <param name="thumbKey">thumbnail key of sim</param>
        /// <param name="firstName">first name of sim</param>
        /// <param name="lastName">last name of sim</param>
        /// <param name="isFemale">gender of sim</param>
        /// <param name="maxTraitsForAge">The maximum number of traits this age can have.</param>
        /// <param name="currentTraits">A list of traits that the sim currently has.</param>
        /// <param name="possibleTraits">possibleTraits ALL of the traits that this sim can have.</param>
        /// <param name="otherTraits">A list of traits that are focused on other ages that can't be changed here, but should be acknoledged for conflicting traits.</param>
        /// <param name="bAllowCurrentTraitChange">True to allow the current traits to be edited.</param>
        /// <param name="bInCAS">True if this is CAS.</param>
        /// <param name="center">True to center this dialog in the parent screen, False otherwise.</param>
        /// <param name="isNewborn">True if sim is a newborn, then don't use sim's picture.</param>
        /// <param name="numAvailable">How many traits will be available to this sim</param>
        /// <param name="allowConflicting">allows conflicting traits</param>
        /// <param name="traitSlot">slot to be allowed traits for</param>
        public TraitsPickerDialog(CASAgeGenderFlags age, CASAgeGenderFlags species, ThumbnailKey thumbKey, string firstName, string lastName, bool isFemale,  int maxTraitsForAge, Dictionary<ulong, ITraitEntryInfo> currentTraits, List<ITraitEntryInfo> possibleTraits, Dictionary<ulong, ITraitEntryInfo> otherTraits, bool bAllowCurrentTraitChange, bool bInCAS, bool center, bool isNewborn, int numAvailable, bool allowConflicting, Sims3.UI.CAS.TraitSlot traitSlot)
            : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
        {
            if (mModalDialogWindow != null)
            {
                mEnableBackgroundDarkening = !bInCAS;
                mAge = age;
                mSpecies = species;
                mIsFemale = isFemale;
                mAllowConflicting = allowConflicting;

                Rect Area = mModalDialogWindow.Area;

                mbInCAS = bInCAS;

                if (mbInCAS)
                {
                    // In CAS the name and portrait strip is hidden, and the dialog's top edge is
                    // moved down by that strip's height.
                    WindowBase topPortion = mModalDialogWindow.GetChildByID((uint)ControlIDs.TopPortionWindow, true);
                    topPortion.Visible = false;

                    Area = mModalDialogWindow.Area;
                    Area.TopLeft = new Vector2(Area.TopLeft.x, Area.TopLeft.y + topPortion.Area.BottomRight.y);
                }
                else
                {
                    // The position is fixed at (-1, -1), so the dialog always starts centred in
                    // its parent before the optional CenterInParent call.
                    Vector2 position = new Vector2(-1, -1);

                    float width = (Area.BottomRight.x - Area.TopLeft.x);
                    float height = (Area.BottomRight.y - Area.TopLeft.y);

                    float cx = position.x;
                    float cy = position.y;

                    if (cx < 0 && cy < 0)
                    {
                        Rect rect = mModalDialogWindow.Parent.Area;
                        float PWidth = (rect.BottomRight.x - rect.TopLeft.x);
                        float PHeight = (rect.BottomRight.y - rect.TopLeft.y);
                        cx = (float)Math.Round((PWidth - width) / 2);
                        cy = (float)Math.Round((PHeight - height) / 2);
                    }
                    Area.Set(cx, cy, cx + width, cy + height);
                }
                mModalDialogWindow.Area = Area;

                // center window
                if (center)
                {
                    mModalDialogWindow.CenterInParent();
                }

                mCurrentTraitsItemGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.AppliedTraitsItemGridID, true) as ItemGrid;
                mAvailableTraitsItemGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.AvailableTraitsItemGridID, true) as ItemGrid;
                mNumDefaultVisibleAvailableTraits = (int)mAvailableTraitsItemGrid.VisibleRows;
                mAvailableTraitsBGWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.AvailableTraitsBGWindow, true) as Window;
                mTraitSlot = traitSlot;
                if (traitSlot == Sims3.UI.CAS.TraitSlot.Normal)
                {
                    mAppliedTraitsBGWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.AppliedTraitsBGWindow, true) as Window;
                }
                else if (traitSlot == Sims3.UI.CAS.TraitSlot.UniversityGraduate)
                {
                    mAppliedTraitsBGWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.AppliedTraitsBGWindowUniversityGraduate, true) as Window;
                    mAppliedTraitsBGWindow.Visible = true;
                    Window eraTraitSelectWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.AppliedTraitsBGWindow, true) as Window;
                    eraTraitSelectWindow.Visible = false;
                }
                else
                {
                    mAppliedTraitsBGWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.AppliedTraitsBGWindowSocialGroup, true) as Window;
                    mAppliedTraitsBGWindow.Visible = true;
                    Window eraTraitSelectWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.AppliedTraitsBGWindow, true) as Window;
                    eraTraitSelectWindow.Visible = false;
                }

                mAddTraitButton = mAppliedTraitsBGWindow.GetChildByID((uint)ControlIDs.AddTraitButtonID,true) as Button;
                mRemoveTraitButton = mAppliedTraitsBGWindow.GetChildByID((uint)ControlIDs.EraseTraitButtonID, true) as Button;
                // This replaces the grid found at line 407 with the one inside the chosen slot
                // panel. Each slot layout carries its own copy.
                mCurrentTraitsItemGrid = mAppliedTraitsBGWindow.GetChildByID((uint)ControlIDs.AppliedTraitsItemGridID, true) as ItemGrid;

                // copy the icons and name
                Window simIconWin = mModalDialogWindow.GetChildByID((uint)ControlIDs.WindowSimIcon, true) as Window;
                ImageDrawable simIconDrawable = simIconWin.Drawable as ImageDrawable;
                if (simIconDrawable != null)
                {
                    if (isNewborn)
                    {
                        ResourceKey key = Sims3.SimIFace.ResourceKey.CreatePNGKey("w_baby_symbol", 0);
                        simIconDrawable.Image = UIManager.LoadUIImage(key);
                        simIconWin.Invalidate();
                    }
                    else
                    {
                        // The default camera is forced whatever camera the caller's key carried.
                        thumbKey.mCamera = ThumbnailCamera.Default;
                        simIconDrawable.Image = UIManager.GetThumbnailImage(thumbKey);
                    }
                    simIconWin.Invalidate();

                    Text nameText = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextSimNameID, true) as Text;
                    nameText.Caption = firstName + " " + lastName;
                }

                Button okButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOkID, true) as Button;
                if (okButton != null)
                {
                    okButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOkayButtonClick);
                }
                Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonCancelID, true) as Button;
                if (cancelButton != null)
                {
                    cancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelButtonClick);
                }

                mCurrentTraitsItemGrid.ItemDoubleClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnAppliedTraitsGridItemDoubleClicked);
                mCurrentTraitsItemGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnAppliedTraitsGridItemClicked);

                mAvailableTraitsItemGrid.ItemDoubleClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnAvailableTraitsGridItemDoubleClicked);
                mAvailableTraitsItemGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnAvailableTraitsGridItemClicked);

                mAddTraitButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnAddTraitButtonClick);
                mRemoveTraitButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnEraseButtonClick);

                Button btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonSortAll, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSortClick);

                btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonSortIntellect, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSortClick);

                btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonSortSocial, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSortClick);

                btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonSortPhysical, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSortClick);

                btn = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonSortLifestyle, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSortClick);
                // The Lifestyle filter exists only for humans.
                if (mSpecies != CASAgeGenderFlags.Human)
                {
                    btn.Visible = false;
                }

                btn = mAppliedTraitsBGWindow.GetChildByID((uint)ControlIDs.ButtonRandomize, true) as Button;
                btn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRandomizeClick);

                mCurrentFilter = Sims3.UI.CAS.TraitGroup.All;

                mbCanChangeCurrentTraits = bAllowCurrentTraitChange;

                // In CAS or with editable traits, the current traits become removable entries in
                // mAddedTraits and the cap is the full age maximum. They are matched through
                // possibleTraits, so a current trait that is not in that list is dropped.
                if (bAllowCurrentTraitChange || mbInCAS)
                {
                    mbCanChangeCurrentTraits = true;
                    mAddedTraits = new List<ITraitEntryInfo>(maxTraitsForAge);
                    mMaxTraits = maxTraitsForAge;
                    foreach (ITraitEntryInfo info in possibleTraits)
                    {
                        if (currentTraits.ContainsKey(info.TraitGuid))
                        {
                            mAddedTraits.Add(info);
                        }
                    }
                }
                else
                {
                    // Here current traits stay fixed and only new picks go in mAddedTraits.
                    // addTraitsCount only sizes the list and must not be negative, because a
                    // negative capacity throws.
                    int addTraitsCount = maxTraitsForAge - currentTraits.Count;
                    mAddedTraits = new List<ITraitEntryInfo>(addTraitsCount);

                    // numAvailable caps the new picks on top of what the sim already has. For
                    // example, 3 current traits and 1 available gives a cap of 4. Zero or less
                    // falls back to the age maximum.
                    if (numAvailable > 0)
                    {
                        mMaxTraits = currentTraits.Count + numAvailable;
                    }
                    else
                    {
                        mMaxTraits = maxTraitsForAge;
                    }
                }

                mOtherTraits = otherTraits;
                mCurrentTraits = currentTraits;
                mAvailableTraits = possibleTraits;

                // This sorts the caller's list in place by localized name. The passed list itself
                // is reordered, not a copy.
                mAvailableTraits.Sort(CompareTraits);

                // UpdateGridPositions reads mMaxTraits, so it must run after the branches above
                // have set it. The grids are then filled with the final layout.
                UpdateGridPositions();

                UpdateCurrentTraitsGrid();
                UpdateAvailableTraitsGrid();

                mSelectedIndex = -1;

                OkayID = (uint)ControlIDs.ButtonOkID;
                CancelID = (uint)ControlIDs.ButtonCancelID;

                mModalDialogWindow.Visible = true;
                mAddTraitButton.Enabled = false;
                mRemoveTraitButton.Enabled = false;

                Audio.StartSound("ui_hardwindow_open");
            }
        }

        private int CompareTraits(ITraitEntryInfo traitA, ITraitEntryInfo traitB)
        {
            string traitALocalized = Responder.Instance.LocalizationModel.LocalizeString(mIsFemale, traitA.TraitNameInfo);
            string traitBLocalized = Responder.Instance.LocalizationModel.LocalizeString(mIsFemale, traitB.TraitNameInfo);
            return traitALocalized.CompareTo(traitBLocalized);
        }

        /// <summary>
        /// Called to recalculate the traits panel position for available and current traits
        /// </summary>
        private void UpdateGridPositions()
        {
            // The applied grid shows exactly mMaxTraits rows. Every row fewer than 5 moves the
            // available panel up by one cell height and gives that row to the available grid. For
            // example, with mMaxTraits of 3, change is 2 cells. A cap above 5 gives a negative
            // change and pushes the panels the other way.
            float visibleRowsAdjustFromDefault = kVisibleAppliedTraits - mMaxTraits;
            float change = mCurrentTraitsItemGrid.CellArea.y * visibleRowsAdjustFromDefault;

            mCurrentTraitsItemGrid.VisibleRows = (uint)mMaxTraits;

            // Show maximum of Default Available traits always.
            mAvailableTraitsItemGrid.VisibleRows = (uint)(mNumDefaultVisibleAvailableTraits + kVisibleAppliedTraits - mMaxTraits);

            // move available traits panel into position
            float moveBy = mAvailableTraitsBGWindow.Area.TopLeft.y - change;
            Rect rect = mAvailableTraitsBGWindow.Area;
            rect.TopLeft = new Vector2(rect.TopLeft.x, moveBy);
            mAvailableTraitsBGWindow.Area = rect;

            // move applied traits panel into position
            moveBy = mAppliedTraitsBGWindow.Area.BottomRight.y - change;
            rect = mAppliedTraitsBGWindow.Area;
            rect.BottomRight = new Vector2(rect.BottomRight.x, moveBy);
            mAppliedTraitsBGWindow.Area = rect;
        }
               
        /// <summary>
        /// Called to end the Traits Picker Dialog panel
        /// </summary>
        /// <param name="endID"></param>
        /// <returns></returns>
        protected override bool OnEnd(uint endID)
        {
            bool end = true;
            Function traitsNeededFalseAlarm = new Function(
                delegate
                {
                    ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
                    string caption = localizationModel.LocalizeString("Ui/Caption/CAS/Traits:RoomForMore");
                    string yesButton = localizationModel.LocalizeString("Ui/Caption/Global:Continue");
                    string noButton = localizationModel.LocalizeString("Ui/Caption/Global:GoBack");

                    bool response = TwoButtonDialog.Show(caption, noButton, yesButton);

                    if (response == false)
                    {
                        EndDialog(2);
                    }
                }
            );

            if (endID == (uint)ControlIDs.ButtonCancelID || endID == 0)
            {
                // A non-Normal slot must end with at least one trait. Cancelling with nothing
                // picked queues the "room for more" prompt and keeps the dialog open instead of
                // closing it.
                if (mTraitSlot != Sims3.UI.CAS.TraitSlot.Normal && mAddedTraits.Count < 1)
                {
                        
                    // The prompt is itself a blocking modal, so it is queued as a one-shot
                    // simulator task rather than shown from inside OnEnd. If the player chooses to
                    // go back, it calls EndDialog(2), which reaches the final branch and closes
                    // the dialog.
                    Simulator.AddObject(new Sims3.UI.OneShotFunctionTask(traitsNeededFalseAlarm));

                    return false;
                }
                else
                {
                    // A cancel that is allowed still returns true, so the dialog closes. Clearing
                    // end sends it to the rollback branch below, which discards every pick.
                    end = false;
                }
            }
            else if (endID == 1)
            {
                // When current traits are editable, they were copied into mAddedTraits by the
                // constructor, so counting mCurrentTraits again would count them twice. Otherwise
                // the fixed current traits add to the total. For example, 2 fixed plus 1 added
                // against a cap of 3 makes 3 and passes.
                int totalCurrentAndAddedTraits = mbCanChangeCurrentTraits ? mAddedTraits.Count : mAddedTraits.Count + mCurrentTraits.Count;
                
                if (mbInCAS == false)
                {
                    // Outside CAS, OK is refused until every slot up to mMaxTraits is filled, or
                    // while a non-Normal slot has no pick. Inside CAS, OK always closes.
                    if (totalCurrentAndAddedTraits < mMaxTraits || (mTraitSlot != Sims3.UI.CAS.TraitSlot.Normal && mAddedTraits.Count < 1))
                    {
                        Simulator.AddObject(new Sims3.UI.OneShotFunctionTask(traitsNeededFalseAlarm));

                        return false;                            
                    }
                }

                end = true;
            }
            else
            {
                end = true;
            }

            if (end)
            {
                // The cost is taken once when the dialog ends by OK or by the "go back" path,
                // whatever was picked. It is never taken on a plain cancel. The result is not
                // clamped, so points can go negative.
                if (mLifetimeTraitCost > 0)
                {
                    int Total = HudController.Instance.Model.CurrentLifetimePoints - mLifetimeTraitCost;
                    HudController.Instance.Model.CurrentLifetimePoints = Total;
                }
            }
            else
            {
                // On cancel, Result must not carry the player's picks. When current traits were
                // editable, it is refilled with the original current traits; otherwise it stays
                // empty, and Show then returns null because the count is zero.
                mAddedTraits.Clear();
                if (mbCanChangeCurrentTraits)
                {
                    foreach (ITraitEntryInfo traitInfo in mCurrentTraits.Values)
                    {
                        mAddedTraits.Add(traitInfo);
                    }
                }
            }

            Audio.StartSound("ui_hardwindow_close");

            return true;
        }

        /// <summary>
        /// Called to accept the Traits.
        /// </summary>
        /// <param name="sender">Who generated the event.</param>
        /// <param name="eventArgs">Event Parameters.</param>
        private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog(1);
        }

        /// <summary>
        /// Called to cancel.
        /// </summary>
        /// <param name="sender">Who generated the event.</param>
        /// <param name="eventArgs">Event Parameters.</param>
        private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            eventArgs.Handled = true;
            EndDialog(0);
        }

        /// <summary>
        /// Called to randomize the available traits.
        /// </summary>
        /// <param name="sender">Who generated the event.</param>
        /// <param name="eventArgs">Event Parameters.</param>
        private void OnRandomizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // All picks are removed first, including editable current traits, so randomizing
            // rebuilds the set from scratch. Removal is silent, so the grids are only refreshed
            // once at the end.
            while(mAddedTraits.Count > 0)
            {
                RemoveTrait(mAddedTraits[mAddedTraits.Count-1], true);
            }

            List <ITraitEntryInfo> usableTraitList = new List<ITraitEntryInfo>(mAvailableTraits);
            usableTraitList.RemoveAll( delegate(ITraitEntryInfo info)
            {
                // CurrentAndAddedTraits is rebuilt for every element this checks. Fixed and
                // other-age traits are excluded so they are never drawn again.
                return CurrentAndAddedTraits.Contains(info) || TraitMatchesCategory(info, Sims3.UI.CAS.TraitGroup.All) == false;
            });


            List<ITraitEntryInfo> currentlyConflictingTraits = new List<ITraitEntryInfo>();

            CASAGSAvailabilityFlags AGSFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(mAge | mSpecies);

            // Every drawn trait is removed from usableTraitList, whether it is picked or not, so
            // the loop ends once the list runs out or the slots are full.
            while (usableTraitList.Count > 0 && ((mAddedTraits.Count + GetCurrentTraitsCount()) < mMaxTraits))
            {
                ITraitEntryInfo traitInfo = Responder.Instance.GetRandomObjectFromList<ITraitEntryInfo>(usableTraitList);
                usableTraitList.Remove(traitInfo);
                if (traitInfo != null && !currentlyConflictingTraits.Contains(traitInfo) && traitInfo.TraitValidForAgeSpecies(AGSFlags))
                {
                    if (!mbInCAS || TraitMatchesCategory(traitInfo, Sims3.UI.CAS.TraitGroup.All))
                    {
                        AddTrait(traitInfo, 0, true);
                        usableTraitList.Remove(traitInfo);
                        // The conflict set is recalculated after each pick, so later draws skip
                        // traits that clash with anything already chosen.
                        currentlyConflictingTraits = Responder.Instance.CASModel.GetTraitsOfSets(CurrentAndAddedTraits.ToArray());
                    }
                }
            }
            UpdateAvailableTraitsTextColors();
            UpdateCurrentTraitsGrid();
        }

        /// <summary>
        /// Delegate used when an item in the applied traits grid is clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="itemClicked"></param>
        private void OnAppliedTraitsGridItemClicked(ItemGrid sender, Sims3.UI.ItemGridCellClickEvent itemClicked)
        {
            mRemoveTraitButton.Enabled = !(sender.SelectedTag == null);
        }

        /// <summary>
        /// Delegate used when an item in the applied traits grid is double clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="itemClicked"></param>
        private void OnAppliedTraitsGridItemDoubleClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            ITraitEntryInfo eraObject = (ITraitEntryInfo)itemClicked.mTag;
            if (eraObject != null)
            {
                bool exists = mAddedTraits.Contains(eraObject);
                if (exists)
                {
                    RemoveTrait(eraObject);
                }
            }
        }

        /// <summary>
        /// Called to erase the currently selected trait.
        /// </summary>
        /// <param name="sender">Who generated the event.</param>
        /// <param name="eventArgs">Event Parameters.</param>
        private void OnEraseButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int index = mCurrentTraitsItemGrid.SelectedItem;
            // Rows before GetCurrentTraitsCount() hold fixed current traits and cannot be erased.
            // A selection of -1 also fails this test.
            if (index >= GetCurrentTraitsCount())
            {
                ITraitEntryInfo traitInfo = (ITraitEntryInfo)mCurrentTraitsItemGrid.InternalGrid.CellTags[0, index];
                RemoveTrait(traitInfo);
            }
        }

        /// <summary>
        /// Delegate for when Available trait entry is single clicked.
        /// </summary>
        /// <param name="sender">Who generated the event.</param>
        /// <param name="itemClicked"></param>
        private void OnAvailableTraitsGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            mSelectedIndex = mAvailableTraitsItemGrid.SelectedItem;
            ITraitEntryInfo traitInfo = (ITraitEntryInfo)itemClicked.mTag;

            bool exists = mAddedTraits.Contains(traitInfo);
            mAddTraitButton.Enabled = exists == false && ((mAddedTraits.Count + GetCurrentTraitsCount()) < mMaxTraits);
        }

        /// <summary>
        /// Delegate for when Available trait entry is double clicked.
        /// </summary>
        /// <param name="sender">The Available Traits SeeableGrid.</param>
        /// <param name="itemClicked">The item that was clicked on.</param>
        private void OnAvailableTraitsGridItemDoubleClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
        {
            ITraitEntryInfo traitInfo = (ITraitEntryInfo)itemClicked.mTag;

            bool exists = mAddedTraits.Contains(traitInfo);

            // remove
            if (exists)
            {
                RemoveTrait(traitInfo);
            }
            else
            {
                // don't add conflicting
                Text nameText = itemClicked.mWin.GetChildByID((uint)ControlIDs.TraitEntryText, true) as Text;
                // The greyed text colour is the only "can't add" flag. Colour equality decides it,
                // so both colour constants have to stay distinct.
                bool bDisabled = nameText.TextColor == kTraitUnavailableTextColor;

                if (!bDisabled)
                {
                    AddTrait(traitInfo, mSelectedIndex);
                }
            }
        }

        /// <summary>
        /// Called to add the currently selected trait.
        /// </summary>
        /// <param name="sender">Who generated the event.</param>
        /// <param name="eventArgs">Event Parameters.</param>
        private void OnAddTraitButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            int selected = mSelectedIndex;
            if (selected >= 0)
            {
                ItemGridCellItem item = mAvailableTraitsItemGrid.Items[selected];
                ITraitEntryInfo traitInfo = (ITraitEntryInfo)item.mTag;

                // don't add conflicting
                Text nameText = item.mWin.GetChildByID((uint)ControlIDs.TraitEntryText, true) as Text;
                // mSelectedIndex indexes the grid as it is now. Filtering clears the add button,
                // so a stale index is not reached through the button.
                bool bDisabled = nameText.TextColor == kTraitUnavailableTextColor;

                if (!bDisabled)
                {
                    AddTrait(traitInfo, selected);
                }
            }
        }

        private void OnSortClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            switch ((ControlIDs)sender.ID)
            {
                case ControlIDs.ButtonSortAll: mCurrentFilter = Sims3.UI.CAS.TraitGroup.All; break;
                case ControlIDs.ButtonSortIntellect: mCurrentFilter = Sims3.UI.CAS.TraitGroup.Intellect; break;
                case ControlIDs.ButtonSortSocial: mCurrentFilter = Sims3.UI.CAS.TraitGroup.Social; break;
                case ControlIDs.ButtonSortPhysical: mCurrentFilter = Sims3.UI.CAS.TraitGroup.Physical; break;
                case ControlIDs.ButtonSortLifestyle: mCurrentFilter = Sims3.UI.CAS.TraitGroup.Lifestyle; break;
            }

            mAddTraitButton.Enabled = false;
            UpdateAvailableTraitsGrid();

            eventArgs.Handled = true;
        }

        /// <summary>
        /// Called to add a trait to the sim from the Available Traits grid.
        /// </summary>
        /// <param name="trait">Trait to add to Sim.</param>
        /// <param name="rowIndex">Row index.</param>
        private void AddTrait(ITraitEntryInfo trait, int rowIndex)
        {
            AddTrait(trait, rowIndex, false);
            Audio.StartSound("ui_cas_trait_add");
        }

        /// <summary>
        /// Called to add a selected trait
        /// </summary>
        /// <param name="trait"></param>
        /// <param name="rowIndex"></param>
        /// <param name="silent">Play the audio and animation</param>
        private void AddTrait(ITraitEntryInfo trait, int rowIndex, bool silent)
        {
            bool exists = mAddedTraits.Contains(trait);
            // The cap check matches the greying in UpdateAvailableTraitsTextColors. Nulls and
            // duplicates are ignored without any feedback.
            if (trait != null && exists == false && ((mAddedTraits.Count+GetCurrentTraitsCount()) < mMaxTraits))
            {
                mAddedTraits.Add(trait);

                if (!silent)
                {
                    UpdateCurrentTraitsGrid();
                    UpdateAvailableTraitsTextColors();

                    if (mbInCAS)
                    {
                        Function showTraitAnimation = new Function(
                            delegate
                            {                                             
                                Responder.Instance.CASModel.PlayTraitAnimation(trait.TraitGuid);                                                 
                            }
                        );

                        // The CAS animation is queued as a simulator task rather than played
                        // inline from the UI handler.
                        Simulator.AddObject(new OneShotFunctionTask(showTraitAnimation));
                    }
                }                

                mAvailableTraitsItemGrid.SelectedItem = -1;
                mCurrentTraitsItemGrid.SelectedItem = -1;
                mSelectedIndex = -1;

                mAddTraitButton.Enabled = false;
                mRemoveTraitButton.Enabled = false;
            }
        }

        /// <summary>
        /// Called to remove a trait from the sim.
        /// </summary>
        /// <param name="trait">trait to remove.</param>
        private void RemoveTrait(ITraitEntryInfo trait)
        {
            RemoveTrait(trait, false);
            Audio.StartSound("ui_cas_trait_remove");
        }
        private void RemoveTrait(ITraitEntryInfo trait, bool silent)
        {
            if (trait != null)
            {
                mAddedTraits.Remove(trait);

                if (!silent)
                {
                    UpdateCurrentTraitsGrid();
                    UpdateAvailableTraitsTextColors();
                }

                mAvailableTraitsItemGrid.SelectedItem = -1;
                mCurrentTraitsItemGrid.SelectedItem = -1;
                mSelectedIndex = -1;

                mAddTraitButton.Enabled = false;
                mRemoveTraitButton.Enabled = false;
            }
        }

        /// <summary>
        /// Called to add an trait entry to the specified grid.
        /// </summary>
        /// <param name="grid">Grid to add entry to.</param>
        /// <param name="layoutKey"></param>
        /// <param name="trait"></param>
        /// <param name="disableText"></param>
        private void AddTraitToGrid(ItemGrid grid, ResourceKey layoutKey, ITraitEntryInfo trait, bool disableText, bool useBGColor1)
        {
            Window win = UIManager.LoadLayout(layoutKey).GetWindowByExportID(kWinExportID) as Window;

            StdDrawable stdDrawable = win.Drawable as StdDrawable;
            ResourceKey stdKey = ResourceKey.CreatePNGKey((useBGColor1) ? "cas_traits_row_lighter_r2" : "cas_traits_row_darker_r2", 0);
            stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(stdKey);
           
            ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;

            if (win != null)
            {
                Text nameText = win.GetChildByID((uint)ControlIDs.TraitEntryText, true) as Text;
                nameText.Caption = localizationModel.LocalizeString(mIsFemale, trait.TraitNameInfo);
                nameText.TextColor = disableText ? kTraitUnavailableTextColor : kTraitAvailableTextColor;
                
                // set trait icon
                Window traitIconWin = win.GetChildByID((uint)ControlIDs.TraitEntryIcon, true) as Window;
                ImageDrawable traitIconDrawable = traitIconWin.Drawable as ImageDrawable;
                traitIconDrawable.Image = (trait.PieMenuKey != ResourceKey.kInvalidResourceKey) ? UIManager.LoadUIImage(trait.PieMenuKey) : null;

                // set popup tip and help
                win.ToolTipUseDefault = false; 
                win.ToolTipStartTime = Sims3.UI.CAS.CASCharacter.kTooltipHoverDelay;

                if (grid == mCurrentTraitsItemGrid)
                {
                    win.CreateTooltipCallbackFunction = CreateAppliedTraitsTooltip;
                }
                else
                {
                    win.CreateTooltipCallbackFunction = CreateTraitsTooltip;
                }

                grid.AddItem(new ItemGridCellItem(win, trait));
            }
        }

        /// <summary>
        /// Called to update the applied traits grid.
        /// </summary>
        private void UpdateCurrentTraitsGrid()
        {
            mCurrentTraitsItemGrid.Clear();
            ResourceKey key = ResourceKey.CreateUILayoutKey("CASTraitEntry", 0);

            bool bColor = false;

            if (mbCanChangeCurrentTraits == false)
            {
                foreach (ITraitEntryInfo AffinityInfo in mCurrentTraits.Values)
                {
                    AddTraitToGrid(mCurrentTraitsItemGrid, key, AffinityInfo, true, false);
                    bColor = !bColor;
                }
            }
            foreach (ITraitEntryInfo AffinityInfo in mAddedTraits)
            {
                if (AffinityInfo != null)
                {
                    AddTraitToGrid(mCurrentTraitsItemGrid, key, AffinityInfo, false, bColor);
                    bColor = !bColor;
                }
            }            

            // The grid is padded with blank rows up to 5, which keeps the alternating stripes.
            // These padding rows have a null tag, so anything that reads tags from this grid must
            // handle null.
            int emptyRows = kVisibleAppliedTraits - mCurrentTraitsItemGrid.Count;
            for (int i = 0; i < emptyRows; i++)
            {
                Window win = UIManager.LoadLayout(key).GetWindowByExportID(kWinExportID) as Window;

                StdDrawable stdDrawable = win.Drawable as StdDrawable;
                ResourceKey stdKey = ResourceKey.CreatePNGKey((bColor) ? "cas_traits_row_lighter_r2" : "cas_traits_row_darker_r2", 0);
                stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(stdKey);
                bColor = !bColor;
                if (win != null)
                    mCurrentTraitsItemGrid.AddItem(new ItemGridCellItem(win, null));
            }

            mRemoveTraitButton.Enabled = mAddedTraits.Count > 0;
        }

        /// <summary>
        /// Called to update the Current Traits grid.
        /// </summary>
        private void UpdateAvailableTraitsGrid()
        {
            mAvailableTraitsItemGrid.Clear();

            bool bColor = false;

            ResourceKey key = ResourceKey.CreateUILayoutKey("CASTraitEntry", 0);

            List<ITraitEntryInfo> currentlyConflictingTraits = Responder.Instance.CASModel.GetTraitsOfSets(CurrentAndAddedTraits.ToArray());

            CASAGSAvailabilityFlags AGSFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(mAge | mSpecies);
            foreach (ITraitEntryInfo traitInfo in mAvailableTraits)
            {
                if (TraitMatchesCategory(traitInfo))
                {
                    bool isTraitDisabled = traitInfo.TraitValidForAgeSpecies(AGSFlags) == false;
                    isTraitDisabled |= mAddedTraits.Contains(traitInfo);
                    isTraitDisabled |= CurrentTraitContainKey(traitInfo.TraitGuid);
                    isTraitDisabled |= mAllowConflicting == false && currentlyConflictingTraits.Contains(traitInfo);
                    // Once the cap is reached, every available row is greyed, not just the
                    // conflicting ones.
                    isTraitDisabled |= ((mAddedTraits.Count + GetCurrentTraitsCount()) >= mMaxTraits);

                    AddTraitToGrid(mAvailableTraitsItemGrid, key, traitInfo, isTraitDisabled, bColor);

                    bColor = !bColor;
                }
            }
        }

        /// <summary>
        /// This only recolours the existing rows, so the filter and scroll position stay as they
        /// are. Its rules must match those in UpdateAvailableTraitsGrid.
        /// </summary>
        private void UpdateAvailableTraitsTextColors()
        {
            List<ITraitEntryInfo> currentlyConflictingTraits = Responder.Instance.CASModel.GetTraitsOfSets(CurrentAndAddedTraits.ToArray());

            CASAGSAvailabilityFlags AGSFlags = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(mAge | mSpecies);
            ITraitEntryInfo traitInfo;
            bool isTraitDisabled;
            Text nameText;
            foreach (ItemGridCellItem item in mAvailableTraitsItemGrid.Items)
            {
                traitInfo = (ITraitEntryInfo)item.mTag;

                isTraitDisabled = traitInfo.TraitValidForAgeSpecies(AGSFlags) == false;
                isTraitDisabled |= mAddedTraits.Contains(traitInfo);
                isTraitDisabled |= CurrentTraitContainKey(traitInfo.TraitGuid);
                isTraitDisabled |= mAllowConflicting == false && currentlyConflictingTraits.Contains(traitInfo);
                isTraitDisabled |= ((mAddedTraits.Count + GetCurrentTraitsCount()) >= mMaxTraits);

                nameText = item.mWin.GetChildByID((uint)ControlIDs.TraitEntryText, true) as Text;
                nameText.TextColor = isTraitDisabled ? kTraitUnavailableTextColor : kTraitAvailableTextColor;
            }
        }

        private bool TraitMatchesCategory(ITraitEntryInfo trait, Sims3.UI.CAS.TraitGroup filter)
        {
            if (filter == Sims3.UI.CAS.TraitGroup.All)
            {
                // Operator precedence makes this (not in CAS and group is not None) OR group is
                // one of the four named groups. Outside CAS any grouped trait passes the All
                // filter; in CAS only Intellect, Social, Physical and Lifestyle traits pass.
                return mbInCAS == false && trait.CasGroup != Sims3.UI.CAS.TraitGroup.None || trait.CasGroup == Sims3.UI.CAS.TraitGroup.Intellect || trait.CasGroup == Sims3.UI.CAS.TraitGroup.Social || trait.CasGroup == Sims3.UI.CAS.TraitGroup.Physical || trait.CasGroup == Sims3.UI.CAS.TraitGroup.Lifestyle;
            }
            else
            {
                return filter == trait.CasGroup;
            }
        }

        private bool TraitMatchesCategory(ITraitEntryInfo trait)
        {
            return TraitMatchesCategory(trait, mCurrentFilter);
        }

        /// <summary>
        /// Editable current traits already count inside mAddedTraits, so they are counted as zero
        /// here.
        /// </summary>
        private int GetCurrentTraitsCount()
        {
            if (mbCanChangeCurrentTraits)
                return 0;
            else
                return mCurrentTraits.Count;
        }

        private bool CurrentTraitContainKey(ulong traitGuid)
        {
            if (mbCanChangeCurrentTraits)
                return false;
            else
                return mCurrentTraits.ContainsKey(traitGuid);
        }

        #region Tooltip Handler
        Tooltip CreateTraitsTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
        {
            // Get screen coords for right edge and top
            float x = mAvailableTraitsBGWindow.Area.BottomRight.x + 10;
            float y = mAvailableTraitsBGWindow.Area.TopLeft.y;

            // Set position
            tooltipPosition = new Vector2(x, y);
            tooltipPosition = mAvailableTraitsBGWindow.Parent.WindowToScreen(tooltipPosition);

            ItemGridCellItem item = new ItemGridCellItem();
            if (mAvailableTraitsItemGrid.GetItemAtPosition(mousePos, ref item) && item.mTag != null)
            {
                return new CASTraitsTooltip((ITraitEntryInfo)item.mTag, CurrentAndAddedTraits, mIsFemale, true, false, mAllowConflicting, Sims3.UI.CAS.TraitSlot.Normal);
            }
            return null;
        }

        Tooltip CreateAppliedTraitsTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
        {
            WindowBase window = mAppliedTraitsBGWindow;
            // Get screen coords for right edge and top
            float x = window.Area.BottomRight.x + 10;

            // The vertical offset is a fixed value that depends on whether the dialog is in CAS,
            // not derived from the grid.
            float y = mbInCAS ? 60 : 120;

            // Set position
            tooltipPosition = new Vector2(x, y);
            tooltipPosition = window.Parent.WindowToScreen(tooltipPosition);

            ItemGridCellItem item = new ItemGridCellItem();
            if (mCurrentTraitsItemGrid.GetItemAtPosition(mousePos, ref item))
            {
                return new CASTraitsTooltip((ITraitEntryInfo)item.mTag, CurrentAndAddedTraits, mIsFemale, true, false, mAllowConflicting, Sims3.UI.CAS.TraitSlot.Normal);
            }
            return null;
        }
        #endregion
        #endregion            
    }

}
