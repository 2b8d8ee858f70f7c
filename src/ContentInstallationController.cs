/*
 * Window that runs a content install, uninstall or enable pass, chosen by command-line switch, and
 * reports on it. Init reads the switches, relabels the window for the chosen mode, binds its
 * controls and hooks the matching task starter to InitComplete. The started task reports back
 * through ContentName, Progress, LogOutput and Finished, while IsCanceled exposes the cancel flag.
 * Log messages are word-wrapped into mLogTextStrings and drawn through a fixed set of text rows
 * that the scrollbar pans over.
 */
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.SimIFace.CustomContent;
using System;
using System.Collections.Generic;

namespace Sims3.UI
{
    public sealed class ContentInstallationController : Window
    {
        /// <summary>
        /// IDs of child controls in this window's layout. The log rows use consecutive IDs starting
        /// at LogTextStart: ten rows on PC and twenty-three on Mac.
        /// </summary>
        private enum ControlIDs : uint
        {
            Unknown = 0x0,

            ContentNameLabel  = 0x60E0258,
            ContentNameTitle  = 0x60E0259,
            ContentNameText   = 0x60E02C0,

            ProgressLabel     = 0x60DD748,
            ProgressBarClip   = 0x60DD749,
            ProgressText      = 0x60DD730,

            CancelButton      = 0x615DAC0,
            OKButton          = 0x615DAC1,

            Scrollwindow      = 0x614E58A,
            ScrollBar         = 0x614E58B,

            LogTextStart      = 0x614E590,
            LogTextEnd        = 0x614E599,
            LogTextMacEnd     = 0x614E5A6,

            TempLogText       = 0x614E6A0,

            WindowId          = 0x60DD718,
        }

        // Data members
        Text mContentNameText;
        Text mProgressText;
        bool mbCanceled;

        Button mCancelButton;
        Button mOkButton;

        /// <summary>
        /// Full width of the progress bar as laid out; every later bar width is a share of it.
        /// </summary>
        float mMaxBarWidth;

        Window mProgressBar;

        Window mScrollWindow;
        /// <summary>
        /// Every wrapped log line added so far, oldest first; the text rows show a slice of it.
        /// </summary>
        List<string> mLogTextStrings = new List<string>();
        Text[] mLogTextWindows;
        /// <summary>
        /// Measuring control: LogOutput puts candidate text in it to test whether the text fits the
        /// row width.
        /// </summary>
        Text mTempLogText;

        Scrollbar mScrollbar;

        /// <summary>
        /// Height of one log row, used as the scroll step between lines.
        /// </summary>
        int mScrollDelta;


        const int kPCTextCount = 10;
        const int kMacTextCount = 23;

        /// <summary>
        /// Number of log rows, raised to the Mac count in the constructor.
        /// </summary>
        int mTextCount = kPCTextCount;

        string mContentLabelText = "";
        public string ContentName
        {
            set
            {
                if (mContentNameText != null)
                    mContentNameText.Caption = value;
            }
        }
        public string ContentLabelText
        {
            get
            {
                return mContentLabelText;
            }
        }
        /// <summary>
        /// Takes a percentage; for example, 40 with a full width of 300 gives a bar 120 wide. The
        /// label shows the localized percent text.
        /// </summary>
        public int Progress
        {
            set 
            {   
                if(mProgressText != null)
                    mProgressText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Global:Percent", value);
                if (mProgressBar != null)
                {
                    Rect r = mProgressBar.Area;
                    r.Width = (mMaxBarWidth * (float)value) / 100.0f;
                    mProgressBar.Area = r;
                }
            }
        }


        /// <summary>
        /// Word-wraps one message into log lines that fit the width of mTempLogText. A message that
        /// fits is stored whole. Otherwise words are added one at a time until the text reaches
        /// that width; the words before the overflowing one become a line, and the rest goes back
        /// through this setter. For example, "a b c d", where "a b c" is too wide, stores "a b" and
        /// then wraps "c d".
        /// </summary>
        public string LogOutput
        {
            set
            {
                // AutoSize resizes the control to fit its caption, so the original area is saved
                // here and restored after each measurement.
                Rect savedArea = mTempLogText.Area;
                mTempLogText.Caption = value;
                mTempLogText.AutoSize(false);
                Rect winRect = mTempLogText.Area;

                if (winRect.Width <= savedArea.Width)
                {
                    mTempLogText.Area = savedArea;
                    mLogTextStrings.Add(value);
                    UpdateScrollbarLimits();
                    return;
                }

                string[] words = value.Split(' ');
                int len = words.Length;

                String currWords = System.String.Empty;
                String nextWords = System.String.Empty;

                int index=0;

                currWords = words[index];
                mTempLogText.Caption = currWords;
                mTempLogText.AutoSize(false);

                winRect = mTempLogText.Area;
                // A first word that alone reaches the width becomes its own line, and everything
                // after it is logged again.
                if (winRect.Width >= savedArea.Width) 
                {
                    mTempLogText.Area =  savedArea;
                    mLogTextStrings.Add(currWords);
                    UpdateScrollbarLimits();
                    for(int i=index+1; i<len; i++)
                    {
                        if(nextWords == System.String.Empty)
                            nextWords = words[i];
                        else
                            nextWords = nextWords + " " + words[i];
                    }
                    if(nextWords != System.String.Empty)
                        LogOutput = nextWords;
                    return;
                }

                // nextWords trails currWords by one word, holding the longest prefix known to fit.
                while(++index < len)
                {
                    nextWords = currWords;
                    currWords = currWords + " " + words[index];
                    mTempLogText.Caption = currWords;
                    mTempLogText.AutoSize(false);

                    winRect = mTempLogText.Area;
                    if (winRect.Width >= savedArea.Width) 
                    {
                        break;
                    }
                }

                // index stops at the word that overflowed, which starts the remainder below.
                mTempLogText.Area = savedArea;
                mLogTextStrings.Add(nextWords);
                UpdateScrollbarLimits();
                nextWords = System.String.Empty;

                for(int i=index; i<len; i++)
                {
                    if(nextWords == System.String.Empty)
                        nextWords = words[i];
                    else
                        nextWords = nextWords + " " + words[i];
                }
                if(nextWords != System.String.Empty)
                    LogOutput = nextWords;
            }
        }

        /// <summary>
        /// Only true has an effect: OK becomes usable, Cancel is disabled, and with the
        /// ccinstautoclose switch the content manager exits straight away.
        /// </summary>
        public bool Finished
        {
            set 
            {
                if (value)
                {
                    mOkButton.Enabled = true;
                    mCancelButton.Enabled = false;
                    if (CommandLine.FindSwitch("ccinstautoclose") != null)
                        Responder.Instance.ContentManagerModel.Exit();
                }
            }
        }

        public bool IsCanceled
        {
            get
            {
                return mbCanceled;
            }
        }

        public ContentInstallationController(uint winHandle)
            : base(winHandle)
        {
            if (DeviceConfig.IsMac())
                mTextCount = kMacTextCount;
        }

        public override void Init()
        {
            base.Init();
            // If several switches are given, uninstall wins over enable, and enable over install.
            // With none of them, no task is hooked.
            string switchString = CommandLine.FindSwitch("ccinstall");
            bool isInstall = (switchString != null);

            switchString = CommandLine.FindSwitch("ccuninstall");
            bool isUninstall = (switchString != null);

            switchString = CommandLine.FindSwitch("ccenable");
            bool isEnabler = (switchString != null);

            ILocalizationModel lm = Responder.Instance.LocalizationModel;

            // Install wording is the default label; the uninstall and enable branches replace it.
            mContentLabelText = lm.LocalizeString("Ui/Caption/Install:Installing");

            if (isUninstall)
            {
                // The task starter runs on InitComplete rather than here.
                InitComplete += new InitCompleteCallback(UnInstallContent);
                // change label to Uninstalling
                mContentLabelText = lm.
                                       LocalizeString("Ui/Caption/Install:Uninstalling");

                Text windowTitleText = GetChildByID((uint)ControlIDs.ContentNameText, true) as Text;
                if (windowTitleText != null)
                    windowTitleText.Caption = lm.
                      LocalizeString("Ui/Caption/Install:Uninstaller");

                Text contentLabelText = GetChildByID((uint)ControlIDs.ProgressLabel, true) as Text;
                if (contentLabelText != null)
                    contentLabelText.Caption = lm.
                      LocalizeString("Ui/Caption/Install:UninstallProgress");
            }
            else if (isEnabler)
            {
                InitComplete += new InitCompleteCallback(EnableContent);
                mContentLabelText = lm.
                      LocalizeString("Ui/Caption/Install:Enabling");

                Text windowTitleText = GetChildByID((uint)ControlIDs.ContentNameText, true) as Text;
                if (windowTitleText != null)
                    windowTitleText.Caption = lm.
                      LocalizeString("Ui/Caption/Install:Enabler");

                Text contentLabelText = GetChildByID((uint)ControlIDs.ProgressLabel, true) as Text;
                if (contentLabelText != null)
                    contentLabelText.Caption = lm.
                      LocalizeString("Ui/Caption/Install:EnablingProgress");
            }
            else if (isInstall)
            {
                InitComplete += new InitCompleteCallback(InstallContent);
            }

            mCancelButton = GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
            if (mCancelButton != null)
            {
                mCancelButton.Click +=
                    new UIEventHandler<UIButtonClickEventArgs>(CancelButtonClick);
            }

            mOkButton = GetChildByID((uint)ControlIDs.OKButton, true) as Button;
            if (mOkButton != null)
            {
                mOkButton.Click +=
                    new UIEventHandler<UIButtonClickEventArgs>(OKButtonClick);
            }
            
            mContentNameText = GetChildByID((uint)ControlIDs.ContentNameText, true) as Text;
            if (mContentNameText != null)
            {
                mContentNameText.Caption = "";
            }
            mProgressText = GetChildByID((uint)ControlIDs.ProgressText, true) as Text;

            mProgressBar = GetChildByID((uint)ControlIDs.ProgressBarClip, true) as Window;
            // Read while the bar still has its full layout width, before Progress = 0 below
            // shrinks it.
            mMaxBarWidth = mProgressBar.Area.Width;

            mLogTextWindows = new Text[mTextCount];
            // Rows are fetched by offsetting from LogTextStart, so the layout must number them
            // consecutively.
            for (uint i = 0; i < mTextCount; i++)
            {
                mLogTextWindows[i] = GetChildByID((uint)ControlIDs.LogTextStart + i, true) as Text;
            }
            // Every row is taken to share row 0's height.
            mScrollDelta = (int)mLogTextWindows[0].Area.Height;

            mScrollWindow = GetChildByID((uint)ControlIDs.Scrollwindow, true) as Window;
            mScrollbar = GetChildByID((uint)ControlIDs.ScrollBar, true) as Scrollbar;
            // VisibleRange spans mTextCount - 1 rows; for example, 9 rows of 20 gives 180 on PC.
            // UpdateText draws one extra row so a partly scrolled view is still filled.
            mScrollbar.VisibleRange = (mTextCount - 1) * mScrollDelta;
            mScrollbar.ArrowDelta = mScrollDelta;
            mScrollbar.ScrollbarValueChange += OnScrollbarValueChange;

            // Must be bound before any LogOutput call, since the setter measures with it.
            mTempLogText = GetChildByID((uint)ControlIDs.TempLogText, true) as Text;

            Progress = 0;

            Visible = true;

        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Keeps the view pinned to the newest line if it was already at the bottom.
        /// UpperBoundValue becomes count - 1 rows; for example, 12 lines at row height 20 with
        /// VisibleRange 180 gives 220, the bar shows, and a pinned view targets 40. In every other
        /// case the rows are redrawn directly.
        /// </summary>
        private void UpdateScrollbarLimits()
        {
            bool down = false;
            if (mScrollbar.TargetValue >= mScrollbar.UpperBoundValue - mScrollbar.VisibleRange)
                down = true;
            mScrollbar.UpperBoundValue = (mLogTextStrings.Count - 1) * mScrollDelta;
            mScrollbar.Visible = (mScrollbar.UpperBoundValue > mScrollbar.VisibleRange);
            if (down && mScrollbar.Visible)
                mScrollbar.TargetValue = mScrollbar.UpperBoundValue - mScrollbar.VisibleRange;
            else
                UpdateText();
        }

        private void UpdateText()
        {
            int k=0;
            int i = mScrollbar.Value / mScrollDelta;
            for (int j = i + mScrollbar.VisibleRange / mScrollDelta + 1; i < j; i++)
            {
                if (mLogTextStrings.Count > i)
                    mLogTextWindows[k++].Caption = mLogTextStrings[i];
            }
            mScrollWindow.Position = new Vector2(mScrollWindow.Position.x, -(mScrollbar.Value % mScrollDelta));
        }

        /// <summary>
        /// Init gathers the work and sets NumIterations before the task is handed to the simulator;
        /// the uninstall and enable starters below follow the same steps.
        /// </summary>
        private void InstallContent()
        {
            ContentInstallTask task = new ContentInstallTask(this);
            if (task != null)
            {
                task.Init();
                Simulator.AddObject(task);
            }
        }

        private void UnInstallContent()
        {
            ContentUnInstallTask task = new ContentUnInstallTask(this);
            if (task != null)
            {
                task.Init();
                Simulator.AddObject(task);
            }
        }

        private void EnableContent()
        {
            ContentEnableTask task = new ContentEnableTask(this);
            if (task != null)
            {
                task.Init();
                Simulator.AddObject(task);
            }
        }

        /// <summary>
        /// Only records the request, which IsCanceled exposes; nothing here stops a running task.
        /// </summary>
        void CancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            mbCanceled = true;
        }


        void OKButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Responder.Instance.ContentManagerModel.Exit();
        }


        void OnScrollbarValueChange(WindowBase sender, UIValueChangedEventArgs eventArgs)
        {
            UpdateText();
        }
    }

}
