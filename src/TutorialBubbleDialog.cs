/*
 * Shows one tutorial speech bubble at a time, with text, an optional tail, an optional mouse
 * image, a Next button and a pointer arrow aimed at a given control. A single static instance is
 * created by Show and reused by later Show calls, then torn down by Close. Init sizes the bubble
 * to its content and starts a grow effect. When that effect finishes, the text fades in, the Next
 * button appears and a one-shot task reveals the arrow after a delay in seconds. Static helpers
 * enable Next, hide the exit button and show or hide the arrow on the current instance, doing
 * nothing when none exists.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.Hud;

namespace Sims3.UI
{
    public class TutorialBubbleDialog : IDisposable
    {
        public delegate void ButtonPressedEventHandler();

        /// <summary>
        /// Backs both the ButtonPressed event and AddButtonPressedHandler, so handlers added either
        /// way fire together when Next is clicked.
        /// </summary>
        private ButtonPressedEventHandler mButtonPressedHandler;

        protected const string kLayoutName = "TutorialBubbleDialog";

        private enum ControlID : uint
        {
            Window = 1,
            Text = 2,
            Button = 3,
            PointerArrow = 4,
            TailWindow = 10,
            NoTailWindow = 11,
            TextFadeHolder = 12,
            CloseButton = 13,
            /// <summary>
            /// Image children are looked up by every ID from ImagesStart to ImagesEnd inclusive,
            /// which matches the non-None values of the Image enum.
            /// </summary>
            ImagesStart = 100,
            ImagesEnd = 106
        }

        public enum Image : uint
        {
            None = 0,
            MouseLR = 100,
            MouseLMB = 101,
            MouseMMB = 102,
            MouseRMB = 103,
            MouseMMB_NS = 104,
            MouseMMB_Scroll = 105,
            MouseRMB_NSEW = 106,
        };

        const int kWinExportID = 2;

        const float kMinTextHeight = 60;

        WindowBase mWindow;
        Layout mLayout;
        string mText;
        uint mControlId;
        bool mNextVisible;
        bool mWasNextVisible;
        Image mImage;
        bool mTail;
        /// <summary>
        /// Seconds to wait after the bubble's grow effect ends before the pointer arrow is shown.
        /// </summary>
        float mArrowDelayTime;

        Text mTextField;
        Button mNextButton;
        WindowBase mBubbleWindow;
        WindowBase mTailWindow;
        WindowBase mNoTailWindow;
        WindowPointer mWindowPointer;

        FadeEffect mFadeEffect;
        GrowEffect mGrowEffect;
        WindowBase mTextFade;
        FadeEffect mTextFadeEffect;
        /// <summary>
        /// True between triggering the grow effect in Init and its finish; it lets OnEffectFinished
        /// tell the end of the grow-in apart from other bubble effects finishing.
        /// </summary>
        bool mEffectTriggered = false;
        /// <summary>
        /// Handle of the pending arrow-show task; it is disabled before every reschedule and on
        /// Next, hide and dispose so that at most one stays pending.
        /// </summary>
        ObjectGuid mArrowShowScript;

        static TutorialBubbleDialog sInstance = null;

        /// <summary>
        /// The first call builds the instance and hides the seasonal lunar display; later calls
        /// only store the new values and hide the bubble, and those values are laid out when the
        /// bubble's EffectFinished fires while it is hidden, which reruns Init.
        /// </summary>
        public static TutorialBubbleDialog Show(string text, uint controlId, bool nextVisible, Image image, bool tail,
            float delay)
        {
            if (sInstance == null)
            {
                sInstance = new TutorialBubbleDialog(text, controlId, nextVisible, image, tail, delay);
                SimDisplay.SeasonalLunarVisibility = false;
            }
            else
            {
                sInstance.mText = text;
                sInstance.mControlId = controlId;
                sInstance.mNextVisible = nextVisible;
                sInstance.mImage = image;
                sInstance.mTail = tail;
                sInstance.mBubbleWindow.Visible = false;
                sInstance.mArrowDelayTime = delay;
            }
            return sInstance;
        }

        /// <summary>
        /// Restores the seasonal lunar display hidden by Show, disposes the instance and clears it
        /// so the next Show builds a fresh one.
        /// </summary>
        public static void Close()
        {
            if (sInstance != null)
            {
                SimDisplay.SeasonalLunarVisibility = true;

                sInstance.Dispose();
                sInstance = null;
            }
        }

        public static bool NextEnabled
        {
            set
            {
                if (sInstance != null)
                {
                    // The Next button starts disabled and is disabled again on every click, so
                    // callers use this to re-enable it.
                    sInstance.mNextButton.Enabled = value;
                }
            }
        }
        public static void SetNextButtonText(string text)
        {
        }
        public event ButtonPressedEventHandler ButtonPressed
        {
            add
            {
                mButtonPressedHandler = (ButtonPressedEventHandler)System.Delegate.Combine(mButtonPressedHandler, value);
            }
            remove
            {
                mButtonPressedHandler = (ButtonPressedEventHandler)System.Delegate.Remove(mButtonPressedHandler, value);
            }
        }

        public static void AddButtonPressedHandler(ButtonPressedEventHandler f)
        {
            if (sInstance != null)
            {
                sInstance.mButtonPressedHandler += f;
            }
        }

        public static void HideExitButton()
        {
            if (sInstance != null)
            {       
                Button closeButton = sInstance.mWindow.GetChildByID((uint)ControlID.CloseButton, true) as Button;
                closeButton.Visible = false;
            }
        }

        /// <summary>
        /// Everything is bound only when both the layout and its exported window load; Init then
        /// lays out and animates the first bubble.
        /// </summary>
        private TutorialBubbleDialog(string text, uint controlId, bool nextVisible, Image image, bool tail,
            float arrowDelay)
        {
            ResourceKey resourceKey = ResourceKey.CreateUILayoutKey(kLayoutName, 0);
            mLayout = UIManager.LoadLayoutAndAddToWindow(resourceKey, UICategory.Tutorial);
            if (mLayout != null)
            {
                mWindow = mLayout.GetWindowByExportID(kWinExportID);
                if (mWindow != null)
                {
                    mText = text;
                    mControlId = controlId;
                    mNextVisible = nextVisible;
                    mImage = image;
                    mTail = tail;
                    mArrowDelayTime = arrowDelay;

                    mTextField = mWindow.GetChildByID((uint)ControlID.Text, true) as Text;

                    mTextFade = mWindow.GetChildByID((uint)ControlID.TextFadeHolder, true);
                    WindowBase.EffectsList effectList = mTextFade.EffectList;
                    // Of the fade holder's effects the last FadeEffect in the list is kept; the
                    // bubble loop below does the same for fade and grow effects.
                    foreach (EffectBase effect in effectList)
                    {
                        if (effect is FadeEffect)
                        {
                            mTextFadeEffect = effect as FadeEffect;
                        }
                    }

                    mNextButton = mWindow.GetChildByID((uint)ControlID.Button, true) as Button;
                    mNextButton.Enabled = false;
                    mNextButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnNextClicked);
                    mNextButton.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnTransFinished);
                    // Records the button's layout visibility so Init can subtract its height if it
                    // was showing before.
                    mWasNextVisible = mNextButton.Visible;

                    mTextFade.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnTransFinished);
                    mTextFade.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnTransFinished);

                    Button closeButton = mWindow.GetChildByID((uint)ControlID.CloseButton, true) as Button;
                    closeButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCloseClick);

                    mBubbleWindow = mWindow.GetChildByID((uint)ControlID.Window, true);
                    mBubbleWindow.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnEffectFinished);
                    mTailWindow = mWindow.GetChildByID((uint)ControlID.TailWindow, true);
                    mNoTailWindow = mWindow.GetChildByID((uint)ControlID.NoTailWindow, true);

                    effectList = mBubbleWindow.EffectList;
                    foreach (EffectBase effect in effectList)
                    {
                        if (effect is FadeEffect)
                        {
                            mFadeEffect = effect as FadeEffect;
                        }
                        else if (effect is GrowEffect)
                        {
                            mGrowEffect = effect as GrowEffect;
                        }
                    }

                    mWindowPointer = mWindow.GetChildByID((uint)ControlID.PointerArrow, true) as WindowPointer;
                    // The arrow is not forced visible; Init hides it and ShowArrow reveals it
                    // after the delay.
                    mWindowPointer.ForceShow = false;
                    
                    Init();
                }
            }
        }

        private void Init()
        {
            mTextField.Caption = Responder.Instance.LocalizationModel.LocalizeString(mText);
            // The returned value is how much taller the text became, negative if it shrank, and it
            // seeds the bubble's height adjustment.
            float heightChange = AutoSize(mTextField);

            mWindowPointer.Visible = false;

            if (mTailWindow != null)
            {
                mTailWindow.Visible = mTail;
            }

            if (mNoTailWindow != null)
            {
                mNoTailWindow.Visible = !mTail;
            }

            float oldHeight = 0;
            float newHeight = 0;

            // oldHeight gathers the height of content being removed and newHeight that of content
            // being added; each takes the largest single item, not a sum.
            if (mWasNextVisible)
            {
                oldHeight = mNextButton.Area.Height;
            }
            if (mNextVisible)
            {
                newHeight = mNextButton.Area.Height;
            }
            mWasNextVisible = mNextVisible;

            // Only the image whose ID equals mImage is shown, so Image.None hides them all;
            // heights are counted only where visibility actually flips.
            for (uint imgIndex = (uint)ControlID.ImagesStart; imgIndex <= (uint)ControlID.ImagesEnd; imgIndex++)
            {
                WindowBase img = mWindow.GetChildByID(imgIndex, true);
                if (img != null)
                {
                    if (imgIndex == (uint)mImage)
                    {
                        if (!img.Visible)
                        {
                            newHeight = Math.Max(newHeight, img.Area.Height);
                            img.Visible = true;
                        }
                    }
                    else
                    {
                        if (img.Visible)
                        {
                            oldHeight = Math.Max(oldHeight, img.Area.Height);
                            img.Visible = false;
                        }
                    }
                }
            }

            // Adds new content height and removes old. For example, text growing by 20, Next newly
            // shown at 30 and no image change give 20 - (0 - 30) = 50.
            heightChange -= oldHeight - newHeight;

            Rect rect = mGrowEffect.BoundChangeRect;
            // The grow effect's start rectangle moves its top down by the change while the
            // bubble's top below moves up by it, so the bubble grows upward from a fixed bottom
            // edge.
            mGrowEffect.BoundChangeRect = new Rect(new Vector2(rect.TopLeft.x, rect.TopLeft.y + heightChange), rect.BottomRight);
            
            rect = mBubbleWindow.Area;
            mBubbleWindow.Area = new Rect(new Vector2(rect.TopLeft.x, rect.TopLeft.y - heightChange), rect.BottomRight);

            mWindowPointer.ControlId = mControlId;

            mWindow.Visible = true;

            // The order matters: the bubble is shown at the start of its grow, the fade is reset
            // and the text hidden until OnEffectFinished, then the grow is triggered and flagged
            // for that handler.
            mGrowEffect.ResetEffect(true);
            mBubbleWindow.Visible = true;

            mFadeEffect.ResetEffect(false);
            mTextFade.Visible = false;

            mTextFadeEffect.ResetEffect(true);

            mGrowEffect.TriggerEffect(true);
            mEffectTriggered = true;
        }

        /// <summary>
        /// Returns the height change of the text control. An empty caption collapses it to zero
        /// height, so a 60-high field returns -60; otherwise the control auto-sizes and the new
        /// height minus the old is returned.
        /// </summary>
        private float AutoSize(Text text)
        {
            float startingHeight = text.Area.Height;

            if (string.IsNullOrEmpty(text.Caption))
            {
                text.Area = new Rect(text.Area.TopLeft, new Vector2(text.Area.BottomRight.x, text.Area.TopLeft.y));
                return -startingHeight;
            }

            text.AutoSize(true);
            return text.Area.Height - startingHeight;
        }

        /// <summary>
        /// Cancels any pending arrow and disables Next until it is re-enabled; the click is marked
        /// handled only when a handler was registered.
        /// </summary>
        private void OnNextClicked(WindowBase sender, UIButtonClickEventArgs args)
        {
            Simulator.DisableScript(mArrowShowScript);
            mNextButton.Enabled = false;
            if (mButtonPressedHandler != null) {
                mButtonPressedHandler();
                args.Handled = true;
            }
        }

        private void OnCloseClick(WindowBase sender, UIButtonClickEventArgs args)      
         {
            // Quitting goes through the tutorial model rather than closing this dialog directly.
            Responder.Instance.TutorialModel.QuitTutorial();
            args.Handled = true;
        }

        private void OnTransFinished(WindowBase sender, UIHandledEventArgs args)
        {
            args.Handled = true;
        }

        private void OnEffectFinished(WindowBase sender, UIHandledEventArgs args)
        {
            // After the grow-in, the text is shown, the arrow is scheduled for mArrowDelayTime
            // seconds later, the Next button takes the requested visibility, and the flag is
            // cleared so later effect ends take the other path.
            if (mEffectTriggered)
            {                
                mTextFade.Visible = true;
                Simulator.DisableScript(mArrowShowScript);
                mArrowShowScript = Simulator.AddObject(new OneShotFunctionTask(ShowArrow, StopWatch.TickStyles.Seconds,
                    mArrowDelayTime));
                mNextButton.Visible = mNextVisible;   
                mEffectTriggered = false;
            }
            else if(!mBubbleWindow.Visible)
            {
                Init();

            }
            args.Handled = true;
        }

       /// <summary>
       /// Called by the one-shot task; it checks the static instance because the dialog may have
       /// been closed before the delay ran out.
       /// </summary>
       public static void ShowArrow()
        {
            if (sInstance != null)
            {
                sInstance.mWindowPointer.Visible = true;
            }            
        }

        /// <summary>
        /// Restarts the arrow delay using the current instance's stored delay, replacing any
        /// pending show.
        /// </summary>
        public static void ShowDelayedArrow()
        {
            if (sInstance != null)
            {
                Simulator.DisableScript(sInstance.mArrowShowScript);
                sInstance.mArrowShowScript = Simulator.AddObject(new OneShotFunctionTask(ShowArrow,
                    StopWatch.TickStyles.Seconds, sInstance.mArrowDelayTime));
            }
        }

        public static void HideArrow()
        {
            if(sInstance != null)
            {
                sInstance.mWindowPointer.Visible = false;
                Simulator.DisableScript(sInstance.mArrowShowScript);
            }
        }

        /// <summary>
        /// The finalizer passes true so it skips SuppressFinalize, which only the explicit Dispose
        /// path needs.
        /// </summary>
        ~TutorialBubbleDialog()
        {
            Dispose(true);
        }

        private void Dispose(bool fromDtor)
        {
            // mLayout being null afterwards makes a second Dispose skip the teardown.
            if (mLayout != null)
            {
                Simulator.DisableScript(mArrowShowScript);
                mWindow = null;
                mLayout.Shutdown();
                mLayout = null;
            }
            if (!fromDtor)
            {
                System.GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(false);
        }

    }
}
