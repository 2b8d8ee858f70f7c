/*
 * Asks for a new sim's first and last name in a modal two-field dialog and returns what was
 * entered. The shorter Show overloads pass a position of (-1, -1) and, if not given, false for
 * verifyFilename. The full overload builds the dialog, runs it modally and reads its Result before
 * the using block disposes it. The constructor hands a fixed layout to the base two-string dialog,
 * relabels the title and both field captions with localized strings, and limits both entries to
 * the CAS maximum name length.
 */
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.UI
{
    public class NewSimNameDialog : TwoStringInputDialog
    {
        public static List<string> Show(string defaultEntryText, string defaultSecondEntryText, string oKText, string cancelText)
        {
            return Show(defaultEntryText, defaultSecondEntryText, oKText, cancelText, new Vector2(-1f, -1f), false);
        }

        public static List<string> Show(string defaultEntryText, string defaultSecondEntryText, string oKText, string cancelText, bool verifyFilename)
        {
            return Show(defaultEntryText, defaultSecondEntryText, oKText, cancelText, new Vector2(-1f, -1f), verifyFilename);
        }

        public static List<string> Show(string defaultEntryText, string defaultSecondEntryText, string oKText, string cancelText, Vector2 position, bool verifyFilename)
        {
            List<string> result;
            // When modal dialogs are disabled, no dialog is built and callers get null rather than
            // a list, so they must check for null.
            if (ModalDialog.EnableModalDialogs)
            {
                using (NewSimNameDialog newSimNameDialog = new NewSimNameDialog(defaultEntryText, defaultSecondEntryText, oKText, cancelText, position, verifyFilename))
                {
                    newSimNameDialog.StartModal();
                    // Result is read inside the using block, so it is taken before the dialog is
                    // disposed.
                    result = newSimNameDialog.Result;
                }
            }
            else
            {
                result = null;
            }
            return result;
        }

        public NewSimNameDialog(string defaultEntryText, string defaultSecondEntryText, string oKText, string cancelText, Vector2 position, bool verifyFilename)
            : base(kLayoutName, kWinExportID, "", "", "", defaultEntryText, defaultSecondEntryText, oKText, cancelText, position, verifyFilename)
        {
            // If the base left no dialog window, the captions and both length limits are all
            // skipped.
            if (mModalDialogWindow != null)
            {
                // A label that is missing or is not a Text gives null from the as-cast, and its
                // caption is left as the layout set it.
                Text titleLabel = mModalDialogWindow.GetChildByID(7u, true) as Text;
                if (titleLabel != null)
                {
                    titleLabel.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/NewSimNameDialog:Title", new object[0]);
                }
                Text firstNameLabel = mModalDialogWindow.GetChildByID(1u, true) as Text;
                if (firstNameLabel != null)
                {
                    firstNameLabel.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/NewSimNameDialog:FirstName", new object[0]);
                }
                Text lastNameLabel = mModalDialogWindow.GetChildByID(6u, true) as Text;
                if (lastNameLabel != null)
                {
                    lastNameLabel.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Dialog/NewSimNameDialog:LastName", new object[0]);
                }
                // Convert.ToUInt32 throws OverflowException if GetMaxNameLength returns a negative
                // number.
                mEntryTextEdit.MaxTextLength = System.Convert.ToUInt32(CASBasics.GetMaxNameLength());
                mSecondEntryTextEdit.MaxTextLength = System.Convert.ToUInt32(CASBasics.GetMaxNameLength());
            }
        }

        private const string kLayoutName = "NewSimNameDialog";

        private const int kWinExportID = 4096;
    }
}
