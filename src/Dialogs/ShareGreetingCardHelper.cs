/*
 * Persistable holder of a greeting card that opens the share dialog later on a simulator one-shot
 * task, and sends the shared greeting card photo event only when that dialog reports the share
 * succeeded.
 */
using Sims3.SimIFace;

namespace Sims3.UI.Dialogs
{
    [Persistable]
    public class ShareGreetingCardHelper
    {
        IGreetingCard mGreetingCard;

        private ShareGreetingCardHelper()
        {
        }

        public ShareGreetingCardHelper(IGreetingCard greetingCard)
        {
            mGreetingCard = greetingCard;
        }

        /// <summary>
        /// Shows the share greeting card dialog.
        /// </summary>
        public void ShowShareCardDialog()
        {
            Simulator.AddObject(new OneShotFunctionTask(ShowShareCardDialogOneShot));
        }

        private void ShowShareCardDialogOneShot()
        {
            if (CrossroadsShareGreetingCardDialog.Show(mGreetingCard))
            {
                Responder.Instance.SendSharedHolidayGreetingCardPhotoEvent();
            }
        }
    }
}
