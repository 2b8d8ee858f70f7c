/*
 * Lets the player page through a set of dating profiles split by gender and pick one. The
 * constructor sorts the given profiles into a male list and a female list. PopulateGrid then fills
 * the thumbnail grid from whichever list mIsFemaleShowing names, and the gender buttons flip that
 * flag and rebuild the grid. Clicking a grid cell or the previous and next buttons calls
 * UpdateProfile, which fills and shows a detail pane. OnEnd treats that pane as a second page: the
 * send-message button closes the dialog only while the pane is showing, and any other button first
 * hides the pane before a later press may close the dialog.
 */
namespace Sims3.UI.OnlineDating {
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

public class BrowseDatingProfilesDialog : ModalDialog
{
    
    private const string kLayoutName = "BrowseDatingProfilesDialog";
    private const int kWinExportID = 1;

    /// <summary>
    /// Show the dialog and return the selected profile.
    /// </summary>
    public static IDatingProfile Show(List<IDatingProfile> profiles, bool defaultToFemale)
    {
        // When modal dialogs are disabled nothing is shown and null is returned; otherwise the
        // result is still null unless OnEnd stored a profile for the send-message button.
        if (EnableModalDialogs)
        {
            using (BrowseDatingProfilesDialog dlg = new BrowseDatingProfilesDialog(profiles, defaultToFemale))
            {
                dlg.StartModal();
                return dlg.SelectedProfile;
            }
        }

        return null;
    }

    /// <summary>
    /// EntryThumbnail and EntryText are looked up inside each loaded grid entry layout; the
    /// remaining IDs are children of the dialog layout itself.
    /// </summary>
    private enum ControlIDs : int
    {
        // Thumb/Text control IDs.
        EntryThumbnail = 576,
        EntryText = 577,

        // Display control IDs.
        ButtonDone = 0xDF95000,
        ButtonFemale = 0xDF95001,
        ButtonMale = 0xDF95002,
        ProfileGrid = 0xDF95003,
        ProfileSubWindow = 0xDF95004,
        ButtonBack = 0xDF95010,
        ButtonSendMessage = 0xDF95011,
        ButtonPrevious = 0xDF95012,
        ButtonNext = 0xDF95013,
        BodyTypeText = 0xDF95014,
        ButtonClose = 0xDF95015
    }

    private IDatingProfile SelectedProfile;
    private ItemGrid mProfilesGrid;
    private Button mNextButton;
    private Button mPreviousButton;
    private Text mBodyTypeText;
    private Window mProfileWindow;

    /// <summary>
    /// Keyed by IsFemale. The constructor adds both the false and the true key before filling them,
    /// so lookups by mIsFemaleShowing never miss, even when one gender has no profiles.
    /// </summary>
    private Dictionary<bool, List<IDatingProfile>> mProfiles = new Dictionary<bool, List<IDatingProfile>>();

    private bool mIsFemaleShowing;

    protected BrowseDatingProfilesDialog(List<IDatingProfile> profiles, bool defaultToFemale)
        : base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator)
    {
        if (mModalDialogWindow != null)
        {
            // Send message, close, back and done all share OnButtonClick, which ends the dialog
            // with the clicked button's ID and leaves the decision to OnEnd.
            Button okayButton = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ButtonSendMessage, true) as Button;
            okayButton.Click += OnButtonClick;
           
            okayButton = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ButtonClose, true) as Button;
            okayButton.Click += OnButtonClick;

            okayButton = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ButtonBack, true) as Button;
            okayButton.Click += OnButtonClick;

            okayButton = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ButtonDone, true) as Button;
            okayButton.Click += OnButtonClick;

            Button femaleButton = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ButtonFemale, true) as Button;
            femaleButton.Click += OnGenderButtonClick;
            femaleButton.Selected = false;

            Button maleButton = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ButtonMale, true) as Button;
            maleButton.Click += OnGenderButtonClick;
            // Together with the assignment below, exactly one of the two gender buttons starts
            // selected, matching mIsFemaleShowing.
            maleButton.Selected = !defaultToFemale;

            femaleButton.Selected = defaultToFemale;
            mIsFemaleShowing = defaultToFemale;

            mProfilesGrid = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ProfileGrid, true) as ItemGrid;
            mProfilesGrid.ItemClicked += OnGridItemClick;

            mProfileWindow = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ProfileSubWindow, true) as Window;
            mPreviousButton = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ButtonPrevious, true) as Button;
            mPreviousButton.Click += OnPrevNextClick;

            mNextButton = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.ButtonNext, true) as Button;
            mNextButton.Click += OnPrevNextClick;

            mBodyTypeText = mModalDialogWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.BodyTypeText, true) as Text;

            mProfiles.Add(false, new List<IDatingProfile>());
            mProfiles.Add(true, new List<IDatingProfile>());

            // Each profile lands in exactly one list, chosen by its IsFemale flag, in the order
            // given.
            foreach(IDatingProfile profile in profiles)
            {
                mProfiles[profile.IsFemale].Add(profile);
            }

            PopulateGrid();

            mModalDialogWindow.CenterInParent();
            // Default result selection
            OkayID = (uint)BrowseDatingProfilesDialog.ControlIDs.ButtonSendMessage;
            CancelID = (uint)BrowseDatingProfilesDialog.ControlIDs.ButtonDone;
            SelectedID = (uint)BrowseDatingProfilesDialog.ControlIDs.ButtonSendMessage;
        }
    }

    private void PopulateGrid()
    {
        // The selection is reset to -1 so no index from the previously shown list carries over.
        mProfilesGrid.SelectedItem = -1;
        mProfilesGrid.Clear();

        ResourceKey entryKey = ResourceKey.CreateUILayoutKey("BrowseDatingProfilesDialogEntry", 0);

        List<IDatingProfile> profiles = mProfiles[mIsFemaleShowing];
        for (int i = 0; i < profiles.Count; i++)
        {
            IDatingProfile profile = profiles[i];
            // Every entry loads its own copy of the entry layout and takes the window with export
            // ID 1 from it.
            Window profileWindow = UIManager.LoadLayout(entryKey).GetWindowByExportID(kWinExportID) as Window;

            Window thumbWindow = profileWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.EntryThumbnail, true) as Window;
            ImageDrawable thumbDrawable = thumbWindow.Drawable as ImageDrawable;
            if (thumbDrawable != null)
            {
                ThumbnailKey key = profile.ThumbKey;
                key.mSize = ThumbnailSize.ExtraLarge;
                thumbDrawable.Image = UIUtils.GetUIImageFromThumbnailKey(key);
                thumbWindow.Invalidate();
            }

            Text nameText = profileWindow.GetChildByID((uint) BrowseDatingProfilesDialog.ControlIDs.EntryText, true) as Text;
            nameText.Caption = profile.LocalizedName;

            // The profile is stored as the cell's tag, but UpdateProfile and OnEnd read profiles
            // by grid index; the two agree because cells are added in list order.
            mProfilesGrid.AddItem(new ItemGridCellItem(profileWindow, profile));
        }
    }

    private void UpdateProfile()
    {
        int selected = mProfilesGrid.SelectedItem;

        IDatingProfile profile = mProfiles[mIsFemaleShowing][selected];

        // The body type enum member's name is appended to the caption key, and the text is
        // localized for the profile's gender.
        mBodyTypeText.Caption = Responder.Instance.LocalizationModel.LocalizeString(profile.IsFemale, "Ui/Caption/CreateProfileDialog:" + profile.BodyType.ToString(), new object[] { });

        // Reuses CreateProfileDialog's filler, so this dialog's layout must hold children with
        // CreateProfileDialog's name, thumbnail, zodiac, favorites and trait icon IDs.
        CreateProfileDialog.PopulateProfileWindow(mModalDialogWindow, profile);

        // For a grid of 3 entries, selection 0 disables only previous, selection 2 disables only
        // next, and selection 1 enables both.
        mPreviousButton.Enabled = (selected > 0);
        mNextButton.Enabled = (selected < mProfilesGrid.Count - 1);
        mProfileWindow.Visible = true;
    }

    private void OnGridItemClick(WindowBase sender, ItemGridCellClickEvent eventArgs)
    {
        UpdateProfile();
    }

    private void OnPrevNextClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        int selected = mProfilesGrid.SelectedItem;
        // Any sender other than the previous button is treated as next. At either end the
        // selection stays put, but the pane is still refreshed.
        if (sender.ID == (uint) BrowseDatingProfilesDialog.ControlIDs.ButtonPrevious)
        {
            if (selected > 0)
            {
                mProfilesGrid.SelectedItem = selected - 1;
            }
        }
        else
        {
            if (selected < mProfilesGrid.Count - 1)
            {
                mProfilesGrid.SelectedItem = selected + 1;
            }
        }

        UpdateProfile();
        eventArgs.Handled = true;
    }

    private void OnGenderButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        // The male button sets the flag to false, and the grid is rebuilt from the other list.
        mIsFemaleShowing = (sender.ID == (uint) BrowseDatingProfilesDialog.ControlIDs.ButtonFemale);
        PopulateGrid();
        eventArgs.Handled = true;
     }

    private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
    {
        eventArgs.Handled = true;
        EndDialog(eventArgs.ButtonID);
    }

    protected override bool OnEnd(uint controlID)
    {
        // Only the send-message button can return a profile, and only while the detail pane is
        // showing; with the pane hidden it returns false and the dialog stays open.
        if (controlID == OkayID)
        {
            if (mProfileWindow.Visible)
            {
                SelectedProfile = mProfiles[mIsFemaleShowing][mProfilesGrid.SelectedItem];
                return true;
            }

            return false;
        }
        else
        {
            // Close, back and done act as a back step while the pane is showing: they hide it and
            // keep the dialog open. Only a press with the pane hidden closes the dialog, leaving
            // SelectedProfile null.
            if (mProfileWindow.Visible)
            {
                mProfileWindow.Visible = false;
                return false;
            }

            return true;
        }
    }
}
}
