/*
 * Asks the user to confirm a move, showing the prompt, the target household's funds as a money
 * string and the active household's thumbnail; it returns true only when OK is chosen. Show builds
 * the dialog, adds the thumbnail once the window exists, runs it modally and then reads Result.
 * With modal dialogs disabled, Show closes the progress dialog and returns false instead. The
 * button handler and the keyboard OK and Cancel triggers each set mResult before handing off.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.GameEntry;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
	public class MoveConfirmDialog : ModalDialog
	{
		private enum ControlID : uint
		{
			kPromptTextID = 0x00000001,
			kOKButtonID = 0x00000002,
			kCancelButtonID = 0x00000003,
			kHouseholdThumb = 0x00000004,
			kFundsText = 0x00000005,
		};

		private const string kLayoutName = "MovingConfirmDialog";
		private const int kWinExportID = 0x00010000;

		IMovingModel mModel;
		bool mResult;

		/// <summary>
		/// The (-1, -1) position tells the constructor to center the dialog in its parent.
		/// </summary>
		public static bool Show(string promptText, IMovingModel model)
		{
			return Show(promptText, model, new Vector2(-1, -1));
		}

		public static bool Show(string promptText, IMovingModel model, Vector2 position)
		{
			bool val;
			if (EnableModalDialogs)
			{
				using (MoveConfirmDialog dialog = new MoveConfirmDialog(promptText, model, position))
				{
					// done here because mModalDialogWindow must exist
					dialog.MakeHouseholdThumb();

					dialog.StartModal();
					val = dialog.Result;
				}
			}
			else
			{
				ProgressDialog.Close();
				return false;
			}
			return val;
		}

		/// <summary>
		/// If the layout window failed to load, nothing is set up and mModel stays null. The funds
		/// text is used without a null check, so the layout must contain it.
		/// </summary>
		protected MoveConfirmDialog(string promptText, IMovingModel model, Vector2 position)
			: base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
		{
			if (mModalDialogWindow != null)
			{
				mModel = model;

				Text promptTextWindow = mModalDialogWindow.GetChildByID(
								(uint)ControlID.kPromptTextID, true) as Text;
				if (promptTextWindow != null)
				{
					promptTextWindow.Caption = promptText;
				}

				// Update the price field.
                promptTextWindow = mModalDialogWindow.GetChildByID((uint)ControlID.kFundsText, true) as Text;
				int funds = model.TargetHouseholdFunds;
				promptTextWindow.Caption = EAText.GetMoneyString(funds);

				Rect area = mModalDialogWindow.Area;
				float w = area.BottomRight.x - area.TopLeft.x;
				float h = area.BottomRight.y - area.TopLeft.y;

				// is the position explicitly set?
				float x = position.x;
				float y = position.y;
				// Centering happens only when both coordinates are negative; a single negative
				// coordinate is used as given. For example, a 1024×768 parent and a 400×301 dialog
				// give x = round(312) = 312 and y = round(233.5) = 234, since Math.Round rounds
				// halves to the even number.
				if ((x < 0) && (y < 0))
				{
					// no, then calculate it to be in the center of parent
					Rect parent = mModalDialogWindow.Parent.Area;
					float pw = parent.BottomRight.x - parent.TopLeft.x;
					float ph = parent.BottomRight.y - parent.TopLeft.y;
					x = (float)System.Math.Round((pw - w) / 2);
					y = (float)System.Math.Round((ph - h) / 2);
				}

				// Moves the dialog while keeping its measured width and height.
				area.Set(x, y, x + w, y + h);
				mModalDialogWindow.Area = area;

				Button button = mModalDialogWindow.GetChildByID(
					(uint)ControlID.kOKButtonID, false) as Button;
				if (button != null)
				{
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
				}

				button = mModalDialogWindow.GetChildByID(
					(uint)ControlID.kCancelButtonID, false) as Button;
				if (button != null)
				{
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnButtonClick);
				}

				// Provide the basis for the basic dialog keyboard navigation.
				OkayID = (uint)ControlID.kOKButtonID;
				CancelID = (uint)ControlID.kCancelButtonID;
				SelectedID = (uint)ControlID.kOKButtonID;
			}
		}

		// This gets done here because mModalDialogWindow must exist
		private void MakeHouseholdThumb()
		{
			// The casts are used without checks, so the thumbnail window must exist and carry an
			// image drawable; Invalidate makes it redraw with the new image.
			Window picture = mModalDialogWindow.GetChildByID(
					(uint)ControlID.kHouseholdThumb, true) as Window;
			ImageDrawable image = picture.Drawable as ImageDrawable;
			image.Image = Sims3.UI.UIManager.GetThumbnailImage(mModel.ActiveHouseholdThumb);
			picture.Invalidate();
		}

		public bool Result
		{
			get { return mResult; }
		}

		/// <summary>
		/// Both buttons share this handler; any ID other than OK counts as Cancel and sets the
		/// result to false.
		/// </summary>
		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			if (eventArgs.ButtonID == (uint)ControlID.kOKButtonID)
			{
				mResult = true;
				eventArgs.Handled = true;
				EndDialog((uint)ControlID.kOKButtonID);
			}
			else
			{
				mResult = false;
				eventArgs.Handled = true;
				EndDialog((uint)ControlID.kCancelButtonID);
			}
		}

		/// <summary>
		/// Keyboard confirm and cancel set mResult first, then defer to the base handling.
		/// </summary>
		public override void OnTriggerOk()
		{
			mResult = true;
			base.OnTriggerOk();
		}

		public override void OnTriggerCancel()
		{
			mResult = false;
			base.OnTriggerCancel();
		}

		// Need this override since the navigation is unordered.
		public override void OnTriggerForward()
		{
			// With only two buttons, forward and backward both toggle; any selection other than OK
			// moves to OK.
			if (SelectedID == (uint)ControlID.kOKButtonID)
				SelectedID = (uint)ControlID.kCancelButtonID;
			else
				SelectedID = (uint)ControlID.kOKButtonID;
		}

		// Need this override since the navigation is unordered.
		public override void OnTriggerBackward()
		{
			if (SelectedID == (uint)ControlID.kOKButtonID)
				SelectedID = (uint)ControlID.kCancelButtonID;
			else
				SelectedID = (uint)ControlID.kOKButtonID;
		}
	}
}
