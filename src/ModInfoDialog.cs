/*
 * Shows the name list in a modal window that pauses the simulator: Show builds and runs it only
 * while modal dialogs are enabled, and the constructor fills the list, grows the window to fit and
 * centres it.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	// Modal notice that lists the installed files which override base game content, one name to
	// a line, and closes with OK.
	public class ModInfoDialog : ModalDialog
	{
		private const string kLayoutName = "ModInfoDialog";
		private const int kWinExportID = 0x10000;

		private enum ControlID : uint
		{
			kModListTextID = 0x01,
			kOKButtonID = 0x02,
		}

		public static void Show(string[] modNames)
		{
			if (ModalDialog.EnableModalDialogs)
			{
				// The using block disposes the dialog once StartModal returns.
				using (ModInfoDialog dialog = new ModInfoDialog(modNames))
				{
					dialog.StartModal();
				}
			}
		}

		protected ModInfoDialog(string[] modNames)
			: base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, null)
		{
			if (mModalDialogWindow != null)
			{
				float deltaHeight = 0.0f;

				Text listText = mModalDialogWindow.GetChildByID((uint)ControlID.kModListTextID, true) as Text;
				if (listText != null)
				{
					// The window grows by what the list gains over its layout height.
					float baseTextHeight = listText.Area.Height;
					listText.Caption = string.Join("\n", modNames);
					listText.AutoSize(true);
					// A list laid out 20 high that autosizes to 65 adds 45 to the window; a list
					// that shrinks leaves the window's height as it is.
					if (listText.Area.Height > baseTextHeight)
						deltaHeight = listText.Area.Height - baseTextHeight;
				}

				Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.kOKButtonID, true) as Button;
				if (okButton != null)
				{
					okButton.Click += OnButtonClick;
				}

				Rect area = mModalDialogWindow.Area;
				area.Height += deltaHeight;
				mModalDialogWindow.Area = area;
				mModalDialogWindow.CenterInParent();

				// Okay, cancel and the default selection all name the OK button, the only button
				// this dialog looks up.
				OkayID = (uint)ControlID.kOKButtonID;
				CancelID = (uint)ControlID.kOKButtonID;
				SelectedID = (uint)ControlID.kOKButtonID;
			}
		}

		private void OnButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog((uint)ControlID.kOKButtonID);
		}
	}
}
