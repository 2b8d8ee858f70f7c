using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
    // SmartphoneDialogBase serves as a base class to all smartphone dialogs.
    // Each of these dialogs will behave a bit differently (load different
    // layouts, hook up different buttons, etc.) but they perform some operations
    // that are common to all the dialogs. Therefore we are making this class the
    // base class for all the other dialogs.
    public class SmartphoneDialogBase : ModalDialog
    {
        #region Control IDs
        private enum ControlIDs
        {
            kPhoneBrokenOverlay = 0x0001,
            kPhoneDialogControlsContainer = 0x0002,
            kPhoneBackground = 0x0003,
            kCloseButton = 0x0004,
            kAppTitleBackground = 0x0005,
            kAppTitleText = 0x0006,
        }
        #endregion

        #region Static member variables
        // Specifies that our layout is the first layout in our package file.
        static int kExportID = 1;
        #endregion

        #region Member variables
        protected ObjectGuid mPhoneUserGuid;
        #endregion

        public SmartphoneDialogBase(ObjectGuid simGuid, string appTitle, string layoutName)
            : base(layoutName, kExportID, true, PauseMode.PauseSimulator, null)  
        {
            mPhoneUserGuid = simGuid;

            SetPhoneBackground(simGuid);

            Button closeButton = mModalDialogWindow.GetChildByID((uint)ControlIDs.kCloseButton, true) as Button;
            closeButton.Click += OnCloseClicked;
            // The close button is used as the cancel ID, so cancelling the dialog ends it the same
            // way as clicking close.
            CancelID = (uint)ControlIDs.kCloseButton;

            Text appTitleText = mModalDialogWindow.GetChildByID((uint)ControlIDs.kAppTitleText, true) as Text;
            appTitleText.Caption = appTitle;
        }

        public virtual void OnCloseClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Ends the dialog that is currently happening and causes it to return the
            // cancelID if it is ended through this call.
            EndDialog(CancelID);
        }

        private void SetPhoneBackground(ObjectGuid simGuid)
        {
            int phoneSkin = Responder.Instance.SmartphoneModel.GetPhoneSkin(simGuid);
            // A skin of -1 keeps the layout's own background.
            if (phoneSkin == -1)
            {
                return;
            }

            // The current phones support 10 different phone styles (0-indexed).
            // The skin that we receive from the SmartphoneModel is 0-indexed, but
            // the layout that we need to load is based on a 1-index phoneLayout. So
            // we add 1 to the phoneSkin when we figure out which layout to load.
            bool isFuturePhone = Responder.Instance.ServicesModel.DoesSimHaveFuturePhone(simGuid);
            string backgroundLayout = "smartphone_panel";
            if (isFuturePhone)
            {
                backgroundLayout = "futurephone_panel";
            }

            // The skin number is padded to two digits: skin 0 loads "smartphone_panel01" and skin
            // 9 loads "smartphone_panel10".
            if (phoneSkin+1 < 10)
            {
                backgroundLayout += "0";
            }
            backgroundLayout += (phoneSkin + 1);

            Window phoneBackground = mModalDialogWindow.GetChildByID((uint)ControlIDs.kPhoneBackground, true) as Window;
            if (phoneBackground != null)
            {
                ImageDrawable drawable = phoneBackground.Drawable as ImageDrawable;
                if (drawable != null)
                {
                    // The key comes only from the panel name and skin number, so both kinds of
                    // phone use the same numbering.
                    UIImage image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey(backgroundLayout, 0));
                    if (image == null)
                    {
                        // If the image is null, then we have been alerted that
                        // something is wrong. While this dialog has been loaded
                        // something has occurred that has caused it not to be
                        // able to load the correct phone texture (could be
                        // loaded by something else). In this case, we will default
                        // to loading the default 3GS phone skin until the problem
                        // is resolved.
                        if (isFuturePhone)
                        {
                            // The fallback keeps the phone type and uses skin 01.
                            image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("futurephone_panel01", 0));
                        }
                        else
                        {
                            image = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("smartphone_panel01", 0));
                        }
                    }
                    drawable.Image = image;
                }
                phoneBackground.Invalidate();
            }
        }
    }
}
