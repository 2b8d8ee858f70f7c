/*
 * Shows a modal dialog that offers one trait to a Sim and reports whether the user accepted it.
 * Show opens a dialog only when modal dialogs are enabled, no other instance is open and both
 * arguments are non-null. It returns the Accepted flag read after StartModal returns; the OK and
 * Cancel handlers set that flag before ending the dialog. The constructor centers the window,
 * fills in the Sim's thumbnail and name, and picks captions by whether the Sim already has the
 * trait. AddTraitToGrid then loads one trait entry prefab into the grid.
 */
using System;

using Sims3.Metadata;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.SimIFace.CAS;

using Text = Sims3.UI.Text;

using Sims3.SimIFace;

namespace Sims3.UI
{
	public class SocialGroupSuggestedTraitDialog : ModalDialog
	{
		#region Private Variables
		protected const string kLayoutName = "SocialGroupTrait";
		private const int kWinExportID = 1;

		private const int kVisibleAppliedTraits = 1;
		/// <summary>
		/// Non-null while a dialog is open, so a second Show call in that time returns false
		/// without opening anything.
		/// </summary>
		private static SocialGroupSuggestedTraitDialog sDialog = null;

		private ItemGrid mSuggestedTraitItemGrid;

		private ITraitEntryInfo mSuggestedTrait = null;

		private bool mAcceptedSuggestion;
		private bool mIsFemale;

		#endregion Private Variables

		#region Static and Events

		public static bool Show(ISimDescription simDesc,
			ITraitEntryInfo suggestedTrait)
		{
			// If any of these checks fails, nothing is shown and the suggestion counts as
			// declined.
			if (ModalDialog.EnableModalDialogs && sDialog == null && 
				simDesc != null && suggestedTrait != null)
			{
				// The third argument records whether the Sim already has the trait, which selects
				// the full-slot or empty-slot captions.
				sDialog = new SocialGroupSuggestedTraitDialog(
						simDesc, suggestedTrait, simDesc.HasTrait(
						suggestedTrait.TraitGuid));

				sDialog.StartModal();

				// The flag is read before the static is cleared, and clearing it lets the next
				// Show call open a new dialog.
				bool result = sDialog.Accepted;
				sDialog = null;

				return result;
			}

			return false;
		}

		#endregion Static and Events

		#region Ctors

		/// <summary>
		/// Color given to the trait name caption in each grid entry built by AddTraitToGrid.
		/// </summary>
		private Sims3.SimIFace.Color kTraitTextColor = new Sims3.SimIFace.Color(0xFF163996);

		public bool Accepted
		{
			get
			{
				return mAcceptedSuggestion; 
			}
		}
		/// <summary>
		/// Takes the medium thumbnail, name and gender from the description, and always passes the
		/// SocialGroup trait slot.
		/// </summary>
		public SocialGroupSuggestedTraitDialog(ISimDescription simDesc, ITraitEntryInfo suggestedTrait,
			bool hasSuggestedTrait)
			: this(simDesc.GetThumbnailKey(ThumbnailSize.Medium, 0), simDesc.FirstName, simDesc.LastName,
			simDesc.IsFemale, suggestedTrait, TraitSlot.SocialGroup, hasSuggestedTrait)
		{

		}


		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="thumbKey">ThumbnailKey key for the Sim</param>
		/// <param name="firstName">The Sim's first name</param>
		/// <param name="lastName">The Sim's last name</param>
		/// <param name="isFemale">the Sim's gender</param>
		public SocialGroupSuggestedTraitDialog(ThumbnailKey thumbKey, string firstName, string lastName, bool isFemale,
			ITraitEntryInfo suggestedTrait, TraitSlot traitSlot, bool hasSuggestedTrait)
			: base(kLayoutName, kWinExportID, true, ModalDialog.PauseMode.PauseSimulator, null)
		{
			// All setup, including the button handlers, depends on the layout having loaded;
			// without it Accepted stays false.
			if (mModalDialogWindow != null)
			{
				mEnableBackgroundDarkening = true;
				   
				mIsFemale = isFemale;

				// Move the dialog to the desired screen position

				Rect area = mModalDialogWindow.Area;
				// Both coordinates are negative, so the centering branch below is always taken.
				Vector2 screenPosition = new Vector2(-1, -1);

				float width = area.BottomRight.x - area.TopLeft.x;
				float height = area.BottomRight.y - area.TopLeft.y;

				float positionX = screenPosition.x;
				float positionY = screenPosition.y;

				if (positionX < 0 && positionY < 0)
				{
					// Center the dialog horizontally on the screen.
					Rect parentArea = mModalDialogWindow.Parent.Area;

					float parentWidth = parentArea.BottomRight.x - parentArea.TopLeft.x;
					float parentHeight = parentArea.BottomRight.y - parentArea.TopLeft.y;

					// Rounded to whole pixels. For example, a 400-wide dialog in a 1024-wide
					// parent gives (1024 - 400) / 2 = 312.
					positionX = (float)Math.Round((parentWidth - width) / 2.0f);
					positionY = (float)Math.Round((parentHeight - height) / 2.0f);
				}

				area.Set(positionX, positionY, positionX + width, positionY + height);

				mModalDialogWindow.Area = area;
				mModalDialogWindow.CenterInParent();

				// Decorate the dialog

				mSuggestedTraitItemGrid = mModalDialogWindow.GetChildByID((uint)ControlIDs.SuggestedTraitItemGridID,
					true) as ItemGrid;

				Window iconWindow = mModalDialogWindow.GetChildByID((uint)ControlIDs.WindowSimIcon, true) as Window;

				ImageDrawable drawable = iconWindow.Drawable as ImageDrawable;

				// The Sim's name caption is set only when the icon window has an image drawable.
				if (drawable != null)
				{
					thumbKey.mCamera = ThumbnailCamera.Default;

					drawable.Image = UIManager.GetThumbnailImage(thumbKey);
					iconWindow.Invalidate();

					Text textSim = mModalDialogWindow.GetChildByID((uint)ControlIDs.TextSimNameID,
						true) as Text;

					textSim.Caption = firstName + " " + lastName;
				}

				Text explanationText = mModalDialogWindow.GetChildByID((uint)ControlIDs.ExplanationText, 
					true) as Text;

				Text traitCaption = mModalDialogWindow.GetChildByID((uint)ControlIDs.TraitCaption,
					true) as Text;

				Text instructionText = mModalDialogWindow.GetChildByID((uint)ControlIDs.InstructionText,
					true) as Text;

				// A Sim who already has the trait sees the full-slot texts; otherwise the
				// empty-slot texts are used.
				if (hasSuggestedTrait == true)
				{
					explanationText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/NewSocialGroupTrait:FullSlotDescription", new string[]{}); 
					traitCaption.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/NewSocialGroupTrait:CurrentTrait", new string[]{}); 
					instructionText.Caption = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/NewSocialGroupTrait:FullSlotInstruction", new string[]{}); 
				}
				else
				{
					explanationText.Caption = Responder.Instance.LocalizationModel.LocalizeString(
						"UI/Caption/NewSocialGroupTrait:EmptySlotDescription", new string[] { });
					traitCaption.Caption = Responder.Instance.LocalizationModel.LocalizeString(
						"UI/Caption/NewSocialGroupTrait:SuggestedTrait", new string[] { });
					instructionText.Caption = Responder.Instance.LocalizationModel.LocalizeString(
						"UI/Caption/NewSocialGroupTrait:EmptySlotInstruction", new string[] { });
				}

				Button okButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonOkID,
					true) as Button;
				if (okButton != null)
				{
					okButton.Click += OnOkayButtonClick;
				}

				Button cancelButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.ButtonCancelID,
					true) as Button;
				if (cancelButton != null)
				{
					cancelButton.Click += OnCancelButtonClick;
				}

				mSuggestedTrait = suggestedTrait;

				// One visible row, because the grid holds only the single suggested trait.
				mSuggestedTraitItemGrid.VisibleRows = kVisibleAppliedTraits;

				// Clear the toggle.
				mAcceptedSuggestion = false;

				// Clear all of the traits from the grid.
				mSuggestedTraitItemGrid.Clear();

				// The applied trait entry prefab layout.
				ResourceKey itemLayoutKey = ResourceKey.CreateUILayoutKey("CASTraitEntry", 0);

				// Passing false selects the darker row background.
				AddTraitToGrid(mSuggestedTraitItemGrid, itemLayoutKey,
					mSuggestedTrait, false);

				// Registers the OK and Cancel control IDs with the base modal dialog.
				OkayID = (uint)ControlIDs.ButtonOkID;
				CancelID = (uint)ControlIDs.ButtonCancelID;

				mModalDialogWindow.Visible = true;

				Audio.StartSound("ui_hardwindow_open");
			}
		}

		#endregion Ctors

		protected override bool OnEnd(uint endID)
		{
			Audio.StartSound("ui_hardwindow_close");

			// Returning true lets every end request close the dialog; the close sound plays first.
			return true; // allow it to close
		}

		private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;

			mAcceptedSuggestion = true;

			// The flag is set before EndDialog, so Show reads true once StartModal returns.
			EndDialog(1);
		}

		private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;

			mAcceptedSuggestion = false;

			EndDialog(0);
		}

		#region Controls Enums

		/// <summary>
		/// Child window IDs. The two TraitEntry IDs are looked up in the CASTraitEntry prefab, and
		/// the rest in the dialog layout.
		/// </summary>
		private enum ControlIDs : uint
		{
			TraitEntryIcon = 0x20,
			TraitEntryText = 0x22,
			TextSimNameID = 0x02,
			Unused = 0x03,
			SuggestedTraitItemGridID = 0x04,
			ButtonCancelID = 0x05,
			ButtonOkID = 0x06,
			WindowSimIcon = 0x07,
			ExplanationText = 0x08,
			TraitCaption = 0x09,
			InstructionText = 0x0A

		}

		#endregion

		#region Trait Utility Methods
		/// <summary>
		/// Add a trait to the tooltip grid.
		/// </summary>
		/// <param name="layoutKey">Prefab entry resource key</param>
		/// <param name="trait">Trait to add</param>
		private void AddTraitToGrid(ItemGrid grid, ResourceKey layoutKey,
			ITraitEntryInfo trait, bool useBGColor1)
		{
			Window newItem = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1) as Window;

			StdDrawable newDrawable = newItem.Drawable as StdDrawable;
			// useBGColor1 picks the lighter row image, and false picks the darker one.
			ResourceKey bgKey = ResourceKey.CreatePNGKey(useBGColor1 ?
				"cas_traits_row_lighter_r2" : "cas_traits_row_darker_r2", 0);
			newDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(bgKey);

			ILocalizationModel model = Responder.Instance.LocalizationModel;
			if ( newItem != null )
			{
				// Set the name of the trait.
				Text traitCaption = newItem.GetChildByID((uint)ControlIDs.TraitEntryText, true) as Text;

				traitCaption.Caption = model.LocalizeString(mIsFemale,
					trait.TraitNameInfo);

				traitCaption.TextColor = kTraitTextColor;

				// Set the trait icon.
				Window iconWindow = newItem.GetChildByID((uint)ControlIDs.TraitEntryIcon, true) as Window;
				ImageDrawable icon = iconWindow.Drawable as ImageDrawable;

				// A trait whose pie menu key is invalid gets no icon image.
				icon.Image = (trait.PieMenuKey != ResourceKey.kInvalidResourceKey) ? UIManager.LoadUIImage(trait.PieMenuKey) : null;

				// The cell is tagged with the trait, so the trait can be read back from the grid
				// item.
				grid.AddItem(new ItemGridCellItem(newItem, trait));
			}
		}

		#endregion
	}
}
