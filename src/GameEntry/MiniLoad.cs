/*
 * Runs a short lot-loading sequence as a simulator task. The sequence masks the screen, tethers
 * the camera to a lot, waits for that lot to load, and calls up to three optional caller callbacks
 * in a fixed order around the wait. Show creates at most one instance at a time. The static
 * sMiniLoad makes Loading report true until the task clears it at the end. Every callback receives
 * the same param object. A false return or an exception from the screen-masked or lots-loaded
 * callback stops the callbacks after it. If the first callback fails, the lot wait is also
 * skipped.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.UI.GameEntry
{
    public class MiniLoad
    {
        public static void Show(bool waitForSims, ulong lotID, BoolFuncWithParam screenMaskedFunc, BoolFuncWithParam lotsLoadedFunc, BoolFuncWithParam screenUnmaskedFunc, object param)
        {
            // If a load is already running, this call is ignored and its callbacks never run.
            if (sMiniLoad == null)
            {
                // Show always turns on both the screenshot overlay and the progress dialog.
                sMiniLoad = new MiniLoad(waitForSims, true, true, lotID, screenMaskedFunc, lotsLoadedFunc, screenUnmaskedFunc, param);
            }
        }

        public static bool Loading
        {
            get { return sMiniLoad != null; }
        }

        BoolFuncWithParam mScreenMaskedFunc;

        BoolFuncWithParam mLotsLoadedFunc;

        BoolFuncWithParam mScreenUnmaskedFunc;

        object mLoadParam;

        bool mWaitForSims;

        bool mScreenShotOverlay;

        bool mProgressDialog;

        ulong mLotIDToWaitFor;

        private static MiniLoad sMiniLoad;

        public MiniLoad(bool waitForSims, bool screenShotOverlay, bool progressDialog,
            ulong lotID, BoolFuncWithParam screenMaskedFunc,
            BoolFuncWithParam lotsLoadedFunc, BoolFuncWithParam screenUnmaskedFunc, object param)
        {
            mScreenMaskedFunc = screenMaskedFunc;
            mLotsLoadedFunc = lotsLoadedFunc;
            mScreenUnmaskedFunc = screenUnmaskedFunc;
            mLoadParam = param;
            mLotIDToWaitFor = lotID;
            mWaitForSims = waitForSims;
            mScreenShotOverlay = screenShotOverlay;
            mProgressDialog = progressDialog;
            // The work is queued as a one-shot simulator task rather than done here. This lets the
            // constructor return and Show store sMiniLoad before WaitForLotsTask runs.
            Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(WaitForLotsTask));
        }

        void WaitForLotsTask()
        {
            PopupMenu.CloseOptions();
            // assume success, unless one of the user-defined actions tells us otherwise
            bool continueOn = true;

            if (mScreenShotOverlay)
            {
                ScreenCaptureOverlay.Display(true, true);
            }

            CameraController.TetherToLot(mLotIDToWaitFor, true);

            Sims3.SimIFace.Simulator.Sleep(0);
            if (mProgressDialog)
            {
                ILocalizationModel m = Responder.Instance.LocalizationModel;
                ProgressDialog.Show(m.LocalizeString("Ui/Caption/Options:Loading", new object[0]), false);
            }
            if (mScreenMaskedFunc != null)
            {
                try
                {
                    // A false return or a thrown exception sets continueOn to false. That skips
                    // the lot wait and every callback after this one.
                    continueOn = mScreenMaskedFunc(mLoadParam);
                }
                catch
                {
                    continueOn = false;
                }
            }
            if (continueOn)
            {
                World.WaitForLot(mLotIDToWaitFor, mWaitForSims, true);
            }

            // The camera is untethered whether or not the wait took place.
            CameraController.Untether();

            if (continueOn && mLotsLoadedFunc != null)
            {
                try
                {
                    continueOn = mLotsLoadedFunc(mLoadParam);
                }
                catch
                {
                    continueOn = false;
                }
            }
            if (continueOn && mScreenUnmaskedFunc != null)
            {
                try
                {
                    // The return value of this last callback is ignored.
                    mScreenUnmaskedFunc(mLoadParam);
                }
                catch
                {
                    continueOn = false;
                }
            }
            // The progress dialog and the overlay are closed regardless of continueOn, so a
            // failing callback still leaves the screen unmasked.
            if (mProgressDialog)
            {
                ProgressDialog.Close();
            }
            if (mScreenShotOverlay)
            {
                ScreenCaptureOverlay.Display(false, true);

                Sims3.SimIFace.Simulator.Sleep(0);
            }

            // Clearing the static reference comes last. It ends Loading and lets the next Show
            // start a new load.
            sMiniLoad = null;
        }
    }
}
