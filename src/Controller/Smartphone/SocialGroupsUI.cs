/*
 * Builds and runs the smartphone screen that shows the phone user's standing in three social
 * groups and lets them pick a sim to call. Show creates the dialog, calls Init, runs it modally
 * and hands back whichever sim was left-clicked, or null. Init wires each group the same way
 * through InitGroup: it finds every control by adding fixed offsets to a base ID, fills titles,
 * stats, thumbnails, a progress bar, unlock squares and activity text from ISmartphoneModel, and
 * stores the group's window for OnGroupButtonClicked to switch between. Clicking a thumbnail sets
 * mSimToCall and closes the dialog, which is how Show gets its result.
 */
using System;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.CAS;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace;

namespace Sims3.UI.Controller.Smartphone
{
    public class SocialGroupsUI : SmartphoneDialogBase
    {
        #region Nested Types
        /// <summary>
        /// Each group's block is laid out so a base ID plus a Controloffsets value gives the child
        /// control. For example, Nerd_Window 0x0E7C04D0 plus Title 0x1 is 0x0E7C04D1, which is
        /// Nerd_Title. Stat values, activity lines and progress-bar parts sit in their own blocks,
        /// each reached from that block's first ID.
        /// </summary>
        private enum ControlIDs : uint
        {
            // Info Calling Nerd Window
            // HUD_NERD_SOCIALGROUP_WINDOW
            Nerd_Button = 0x0E7C0CD0,
            Rebel_Button = 0x0E7C0CD1,
            Socialite_Button = 0x0E7C0CD2,

            Nerd_Window = 0x0E7C04D0,
            Nerd_Title = 0x0E7C04D1,
            Nerd_RecentUnlocks = 0x0E7C04D2,
            Nerd_RecentUnlockList = 0x0E7C04D3,
            Nerd_Stats = 0x0E7C04D4,
            Nerd_Stat1 = 0x0E7C04D5,
            Nerd_Stat2 = 0x0E7C04D6,
            Nerd_Stat3 = 0x0E7C04D7,
            Nerd_MeetOthers = 0x0E7C04D8,
            Nerd_Thumbnail3 = 0x0E7C04D9,
            Nerd_Thumbnail2 = 0x0E7C04DA,
            Nerd_Thumbnail1 = 0x0E7C04DB,
            Nerd_Stat1Value = 0x0E7D24D0,
            Nerd_Stat2Value = 0x0E7D24D1,
            Nerd_Stat3Value = 0x0E7D24D2,
            Nerd_Activity_Title = 0x0E7C04D2,
            Nerd_Activity1Value = 0x0EC32190,
            Nerd_Activity2Value = 0x0EC32191,
            Nerd_Activity3Value = 0x0EC32192,
            Nerd_GroupProgressBarWindow = 0x0E7D4030,
            Nerd_Unlock1 = 0x0E7D4031,
            Nerd_Unlock2 = 0x0E7D4032,
            Nerd_Unlock3 = 0x0E7D4033,
            Nerd_Unlock4 = 0x0E7D4034,
            Nerd_Unlock5 = 0x0E7D4035,
            Nerd_FillBar = 0x0E7D4036,

            //Influential - REBEL
            Rebel_Window = 0x0E7C0900,
            Rebel_Title = 0x0E7C0901,
            Rebel_RecentUnlocks = 0x0E7C0902,
            Rebel_RecentUnlockList = 0x0E7C0903,
            Rebel_Stats = 0x0E7C0904,
            Rebel_Stat1 = 0x0E7C0905,
            Rebel_Stat2 = 0x0E7C0906,
            Rebel_Stat3 = 0x0E7C0907,
            Rebel_MeetOthers = 0x0E7C0908,
            Rebel_Thumbnail3 = 0x0E7C0909,
            Rebel_Thumbnail2 = 0x0E7C090A,
            Rebel_Thumbnail1 = 0x0E7C090B,
            Rebel_Stat1Value = 0x0E7D2520,
            Rebel_Stat2Value = 0x0E7D2521,
            Rebel_Stat3Value = 0x0E7D2522,
            Rebel_Activity_Title = 0x0E7C0902,
            Rebel_Activity1Value = 0x0EC367E0,
            Rebel_Activity2Value = 0x0EC367E1,
            Rebel_Activity3Value= 0x0EC367E2,
            Rebel_GroupProgressBarWindow = 0x0E7D4860,
            Rebel_Unlock1 = 0x0E7D4861,
            Rebel_Unlock2 = 0x0E7D4862,
            Rebel_Unlock3 = 0x0E7D4863,
            Rebel_Unlock4 = 0x0E7D4864,
            Rebel_Unlock5 = 0x0E7D4865,
            Rebel_FillBar = 0x0E7D4866,

            // Incluential - SOCIALITE
            Socialite_Window = 0x0E7C08A0,
            Socialite_Title = 0x0E7C08A1,
            Socialite_RecentUnlocks = 0x0E7C08A2,
            Socialite_RecentUnlockList = 0x0E7C08A3,
            Socialite_Stats = 0x0E7C08A4,
            Socialite_Stat1 = 0x0E7C08A5,
            Socialite_Stat2 = 0x0E7C08A6,
            Socialite_Stat3 = 0x0E7C08A7,
            Socialite_MeetOthers = 0x0E7C08A8,
            Socialite_Thumbnail3 = 0x0E7C08A9,
            Socialite_Thumbnail2 = 0x0E7C08AA,
            Socialite_Thumbnail1 = 0x0E7C08AB,
            Socialite_Stat1Value = 0x0E7D2540,
            Socialite_Stat2Value = 0x0E7D2541,
            Socialite_Stat3Value = 0x0E7D2542,
            Socialite_Activity_Title = 0x0E7C08A2,
            Socialite_Activity1Value = 0x0EC36810,
            Socialite_Activity2Value = 0x0EC36811,
            Socialite_Activity3Value = 0x0EC36812,
            Socialite_GroupProgressBarWindow = 0x0E7D4890,
            Socialite_Unlock1 = 0x0E7D4891,
            Socialite_Unlock2 = 0x0E7D4892,
            Socialite_Unlock3 = 0x0E7D4893,
            Socialite_Unlock4 = 0x0E7D4894,
            Socialite_Unlock5 = 0x0E7D4895,
            Socialite_FillBar = 0x0E7D4896,
            // HUD_NERD_SOCIALGROUP_PEOPLE_WINDOW
            Nerd_MeetOthersWindow = 0x0E8FA7B0,
            Rebel_MeetOthersWindow = 0x0E8FA7B1,
            Socialite_MeetOthersWindow = 0x0E8FA7B2,

            //HUD_NERD_SOCIALGROUP_OVERLAY
            CrackedOverlay = 0x1
        }

        /// <summary>
        /// Values repeat across the sub-groups because each sub-group is added to a different base:
        /// the window ID, the first stat value ID, the first activity ID, or the progress-bar
        /// window ID.
        /// </summary>
        private enum Controloffsets : uint
        {
            Window = 0x0,
            Title = 0x1,
            Unlocks = 0x2,
            UnlockList = 0x3,
            Stats = 0x4,
            Stat1 = 0x5,
            Stat2 = 0x6,
            Stat3 = 0x7,
            MeetOthers = 0x8,
            Thumb1 = 0x9,
            Thumb2 = 0xA,
            Thumb3 = 0xB,

            Stat1Value = 0x0,
            Stat2Value = 0x1,
            Stat3Value = 0x2,

            Activity1Text = 0x0,
            Activity2Text = 0x1,
            Activity3Text = 0x2,

            ProgressBarWin = 0x0,
            Unlock1 = 0x1,
            Unlock2 = 0x2,
            Unlock3 = 0x3,
            Unlock4 = 0x4,
            Unlock5 = 0x5,
            Bar = 0x6,
        }
        #endregion Nested Types
        #region Constants
        public const string kNerd = "Nerd";
        public const string kRebel = "Rebel";
        public const string kSocialite = "Socialite";

        /// <summary>
        /// InitGroup's empty check reads indices 0 to 2 of GetSimsToShow's result, so that array
        /// must hold at least three entries.
        /// </summary>
        const int kNumSimsToShow = 3;
        const int kNumStatsToShow = 3;
        const int kNumUnlocks = 5;
        #endregion Constants
        #region Member Variables
        protected ISmartphoneModel mModel;

        Window mNerdWindow;
        Window mRebelWindow;
        Window mSocialiteWindow;

        /// <summary>
        /// Stays null until a thumbnail is left-clicked; Show copies it out after the modal loop
        /// ends.
        /// </summary>
        IMiniSimDescription mSimToCall = null;

        Window mCrackedOverlay;
        #endregion Member Variables
        #region Properties
        public IMiniSimDescription SimToCall
        {
            get { return mSimToCall; }
        }
        #endregion Properties
        /// <summary>
        /// Only caches the model; the controls are looked up and filled in Init, which Show runs
        /// before StartModal.
        /// </summary>
        public SocialGroupsUI(ObjectGuid simGuid)
            : base(simGuid, Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/Smartphone/SocialGroupsUI:SocialGroupsUI"), kLayoutName)
        {
            mModel = Responder.Instance.SmartphoneModel;
        }

        /// <summary>
        /// The group name passed here is both the button's tag and the key given to every model
        /// query for that group.
        /// </summary>
        private void Init()
        {
            // Nerd
            InitGroup((uint)ControlIDs.Nerd_Button
                , (uint)ControlIDs.Nerd_Window
                , (uint)ControlIDs.Nerd_Stat1Value
                , (uint)ControlIDs.Nerd_GroupProgressBarWindow
                , (uint)ControlIDs.Nerd_MeetOthersWindow
                , (uint)ControlIDs.Nerd_Activity1Value
                , kNerd);

            // Rebel
            InitGroup((uint)ControlIDs.Rebel_Button
                , (uint)ControlIDs.Rebel_Window
                , (uint)ControlIDs.Rebel_Stat1Value
                , (uint)ControlIDs.Rebel_GroupProgressBarWindow
                , (uint)ControlIDs.Rebel_MeetOthersWindow
                , (uint)ControlIDs.Rebel_Activity1Value
                , kRebel);

            // Socialite
            InitGroup((uint)ControlIDs.Socialite_Button
                , (uint)ControlIDs.Socialite_Window
                , (uint)ControlIDs.Socialite_Stat1Value
                , (uint)ControlIDs.Socialite_GroupProgressBarWindow
                , (uint)ControlIDs.Socialite_MeetOthersWindow
                , (uint)ControlIDs.Socialite_Activity1Value
                , kSocialite);
        }

        /// <summary>
        /// Fills one group's page entirely from the model at open time, with nothing refreshed
        /// later. Most lookups are cast without a null check, so every ID passed in must exist in
        /// the layout.
        /// </summary>
        private void InitGroup(uint buttonID, uint baseControlID, uint statID, uint progressWinID, uint meetWinID, uint activityID, string groupName)
        {
            Button button = mModalDialogWindow.GetChildByID(buttonID, true) as Button;
            button.Click += OnGroupButtonClicked;
            // OnGroupButtonClicked reads this tag to decide which group window to show.
            button.Tag = groupName;
            Window baseWindow = mModalDialogWindow.GetChildByID(baseControlID, true) as Window;
            switch (groupName)
            {
                case kNerd:
                    mNerdWindow = baseWindow;
                    break;
                case kRebel:
                    mRebelWindow = baseWindow;
                    break;
                case kSocialite:
                    mSocialiteWindow = baseWindow;
                    break;
            }

            Text txt = mModalDialogWindow.GetChildByID(baseControlID + (uint)Controloffsets.Title, true) as Text;
            string captionText = mModel.GetSocialGroupTitle(groupName, mPhoneUserGuid);
            txt.Caption = captionText;

            // Set the "most recent unlock" captions
            txt = mModalDialogWindow.GetChildByID((uint)ControlIDs.Nerd_RecentUnlocks, true) as Text;
            txt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Blog/Nerd/Activities:Title");
            txt = mModalDialogWindow.GetChildByID((uint)ControlIDs.Rebel_RecentUnlocks, true) as Text;
            txt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Blog/Rebel/Activities:Title");
            txt = mModalDialogWindow.GetChildByID((uint)ControlIDs.Socialite_RecentUnlocks, true) as Text;
            txt.Caption = Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Blog/Socialite/Activities:Title");

            // Get & Set the Stats.
            string[] stats = new string[kNumStatsToShow] { "0", "0", "0" };
            mModel.GetStatsAndValues(groupName, mPhoneUserGuid, ref stats);
            for (int i = 0; i < kNumStatsToShow; ++i)
            {
                if (stats[i] != null)
                {
                    // Stat value controls are consecutive, so the i-th stat goes to statID + i.
                    txt = mModalDialogWindow.GetChildByID(statID + (uint)i, true) as Text;
                    txt.Caption = stats[i];
                }
            }

            // Account for no valid sims to show.
            IMiniSimDescription[] simsInfo = mModel.GetSimsToShow( groupName );
            // With all three slots empty the whole meet-others window is hidden rather than
            // showing three blank frames.
            if ( ( simsInfo[0] == null ) && ( simsInfo[1] == null ) && ( simsInfo[2] == null ) )
            {
                Window sims = mModalDialogWindow.GetChildByID(meetWinID, true) as Window;
                sims.Visible = false;
            }
            else
            {
                // Get & Set thumbnails.
                for (uint i = 0u; i < kNumSimsToShow; ++i)
                {
                    // Slot i uses base + 0x9 + i, so the first sim goes to the control the enum
                    // calls Thumbnail3 (…D9) and the third to Thumbnail1 (…DB).
                    Window win = mModalDialogWindow.GetChildByID(baseControlID + (uint)Controloffsets.Thumb1 + i, true) as Window;
                    if (win != null)
                    {
                        if (simsInfo[i] != null)
                        {
                            InitThumbnail(simsInfo[i], win);
                        }
                        else
                        {
                            // The empty slot's parent frame is hidden, not just the image.
                            win.Parent.Visible = false;
                        }
                    }
                }
            }

            float level = 0.0f;
            level = mModel.GetCurrentInfluenceGroupLevel(groupName, mPhoneUserGuid);

            FillBarController unlockProgressBar = mModalDialogWindow.GetChildByID(progressWinID + (uint)Controloffsets.Bar, true) as FillBarController;
            // The level is scaled onto the fill bar's range; for example, a level of 4.5 gives a
            // bar value of 45.
            unlockProgressBar.Value = level * 10.0f; // 10x to make the fill bar 100 instead of 10.

            // Set up the progress bar, grab how many unlocks have been achieved.
            int numUnlocks = 0;
            // Only the count of unlocks comes back, by ref. The loop below marks squares 0 to
            // numUnlocks-1 as unlocked and the rest as locked, so numUnlocks 2 gives two unlocked
            // and three locked of the five.
            mModel.GetUnlockData(groupName, mPhoneUserGuid, ref numUnlocks);
            for (int i = 0; i < kNumUnlocks; ++i)
            {
                Window win = mModalDialogWindow.GetChildByID(progressWinID + (uint)Controloffsets.Unlock1 + (uint)i, true) as Window;
                if (win != null)
                {
                    ImageDrawable sqDraw = win.Drawable as ImageDrawable;
                    if (sqDraw != null)
                    {
                        if (i < numUnlocks)
                        {
                            sqDraw.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("SocialGroupUnlockUnlocked", 0));
                        }
                        else
                        {
                            sqDraw.Image = UIManager.LoadUIImage(Sims3.SimIFace.ResourceKey.CreatePNGKey("SocialGroupUnlockLocked", 0));
                        }
                        // Invalidate makes the window redraw with the image just swapped in.
                        win.Invalidate();
                    }
                }
            }

            // Grab the activity data for this social group.
            string [] unlockData = mModel.GetLocalizedActivityStringFromRandomCountAndKey(groupName);
            txt = mModalDialogWindow.GetChildByID(activityID, true) as Text;
            txt.Caption = string.Empty;

            for ( int i = 0; i < unlockData.Length; ++i )
            {
                if ( unlockData[i] != null)
                {
                    txt.Caption += ( i > 0 ? "\n" : "" ) + unlockData[i];
                }
            }
            // AutoSize lets the text grow past its frame so the parent ScrollWindow has something
            // to scroll.
            txt.AutoSize(true);

            ScrollWindow sw = txt.Parent as ScrollWindow;
            if (sw != null)
            {
                // Add MouseWheel Handler.
                txt.MouseWheel += OnScrollWindowMouseWheel;
                sw.Update();
            }

            // Cracked window overlay.
            mCrackedOverlay = mModalDialogWindow.GetChildByID( (uint)ControlIDs.CrackedOverlay, true ) as Window;
            mCrackedOverlay.Visible = mModel.IsSmartPhoneBroken( mPhoneUserGuid );
        }

        /// <summary>
        /// Scrolls by moving the text control itself, since the sender is the text and its parent
        /// must be a ScrollWindow. Nothing happens when the vertical scroll bar is hidden, meaning
        /// the text fits.
        /// </summary>
        private void OnScrollWindowMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            WindowBase cont = sender.Parent;
            ScrollWindow theWin = cont as ScrollWindow;
            if (theWin == null)
            {
                return;
            }

            if (theWin.VerticalScrollBar.Visible)
            {
                // The wheel delta is turned into arrow steps, with the sign flipped so wheel-up
                // scrolls toward the top. For example, 120 gives -1 and -240 gives 2.
                int delta = -(eventArgs.MouseWheelDelta / 100);
                if (delta == 0)
                {
                    // A small movement such as 50 divides to 0, so it is forced to one step in the
                    // wheel's direction (here -1) and never gets lost.
                    delta = (eventArgs.MouseWheelDelta < 0) ? 1 : -1;
                }
                if ((delta < 0 && !theWin.VerticalScrollBar.AtTop()) || (delta > 0 && !theWin.VerticalScrollBar.AtBottom()))
                {
                    int scrollChange = delta * theWin.VerticalScrollBar.ArrowDelta;

                    // The two clamps keep Value + scrollChange within MinValue and UpperBoundValue
                    // - VisibleRange. For example, with ArrowDelta 20, Value 10, MinValue 0 and
                    // delta -1, the change of -20 is cut to -10.
                    scrollChange = (theWin.VerticalScrollBar.Value + scrollChange) < theWin.VerticalScrollBar.MinValue ? (theWin.VerticalScrollBar.MinValue - theWin.VerticalScrollBar.Value) : scrollChange;
                    scrollChange = (theWin.VerticalScrollBar.Value + scrollChange) > (theWin.VerticalScrollBar.UpperBoundValue - theWin.VerticalScrollBar.VisibleRange) ? (theWin.VerticalScrollBar.UpperBoundValue - theWin.VerticalScrollBar.VisibleRange) - theWin.VerticalScrollBar.Value : scrollChange;

                    // The text moves opposite to the scroll change. Update is then called on the
                    // scroll window, as InitGroup does after resizing the text.
                    sender.Position = new Vector2(sender.Position.x, sender.Position.y - scrollChange);
                    theWin.Update();
                }
            }
        }

        /// <summary>
        /// Shows the sim's large thumbnail with the default camera. It then makes toInit's first
        /// child the click and tooltip target: the Tag set here is what OnSimClicked and
        /// InfluentialCelebrityTooltip.CreateTooltip read back. toInit must have a Window as child
        /// 0.
        /// </summary>
        private void InitThumbnail(IMiniSimDescription simDesc, Window toInit)
        {
            ImageDrawable sqDraw = toInit.Drawable as ImageDrawable;
            if (sqDraw != null)
            {
                ThumbnailKey key;

                // Set the image.
                key = simDesc.GetThumbnailKey(ThumbnailSize.Large, 0);
                key.mCamera = ThumbnailCamera.Default;

                sqDraw.Image = UIManager.GetThumbnailImage(key);
                toInit.Invalidate();
            }

            Window toInitChild = toInit.GetChildByIndex(0) as Window;
            toInitChild.Tag = simDesc;
            toInitChild.MouseDown += OnSimClicked;
            toInitChild.CreateTooltipCallbackFunction = InfluentialCelebrityTooltip.CreateTooltip;
        }

        /// <summary>
        /// Turns "a,b" into "+a!\n+b!\n" and returns an empty string for null or empty input.
        /// </summary>
        private string FormatUnlocks(string unformatted)
        {
            string formatted = string.Empty;
            if (!string.IsNullOrEmpty(unformatted))
            {
                string[] unlocks = unformatted.Split(',');
                foreach (string u in unlocks)
                {
                    formatted += @"+" + u + "!\n";
                }
            }

            return formatted;
        }

        /// <summary>
        /// Only a left click on a tagged thumbnail picks a sim. It stores the sim and ends the
        /// dialog with CancelID; Show reads SimToCall after the modal loop ends, whatever ID was
        /// used.
        /// </summary>
        private void OnSimClicked(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            // Phone call.
            if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
            {
                Window win = sender as Window;
                if (win != null)
                {
                    IMiniSimDescription simDesc = win.Tag as IMiniSimDescription;
                    if (simDesc != null)
                    {
                        mSimToCall = simDesc;
                        EndDialog(CancelID);
                    }
                }
            }
        }

        /// <summary>
        /// Hides and disables all three group windows, then shows only the one whose name matches
        /// the button's tag; an unknown tag leaves all of them hidden. Relies on Init having set
        /// all three windows first.
        /// </summary>
        private void OnGroupButtonClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            // Show the proper group.
            Button but = sender as Button;
            if (but != null)
            {
                mNerdWindow.Visible = false;
                mNerdWindow.Enabled = false;
                mRebelWindow.Visible = false;
                mRebelWindow.Enabled = false;
                mSocialiteWindow.Visible = false;
                mSocialiteWindow.Enabled = false;

                string tag = but.Tag as string;
                switch (tag)
                {
                    case kNerd:
                        mNerdWindow.Enabled = true;
                        mNerdWindow.Visible = true;
                        break;
                    case kRebel:
                        mRebelWindow.Enabled = true;
                        mRebelWindow.Visible = true;
                        break;
                    case kSocialite:
                        mSocialiteWindow.Enabled = true;
                        mSocialiteWindow.Visible = true;
                        break;
                }
            }
        }

        [Tunable, TunableComment("# of days to wait before updating the sims shown, float, 0+")]
        public static float kDaysToWaitToUpdateSims = 1.0f;

        /// <summary>
        /// Static rather than an instance field because the constructor passes it to the base
        /// constructor, where instance fields can't be used.
        /// </summary>
        private static string kLayoutName = "SocialGroupsUI";

        private const string kSocialGroupUnlockUnlockedPNGName = "SocialGroupUnlockUnlocked";
        private const string kSocialGroupUnlockLockedPNGName = "SocialGroupUnlockLocked";

        /// <summary>
        /// Blocks until the dialog closes, then puts the picked sim, or null, into toCall.
        /// </summary>
        public static void Show(ObjectGuid simGuid, ref IMiniSimDescription toCall)
        {
            // During a screen grab no dialog opens and toCall keeps whatever value the caller
            // passed in.
            if (ScreenGrabController.InProgress)
            {
                return;
            }

            // using disposes the dialog once the result has been copied out.
            using (SocialGroupsUI dialog = new SocialGroupsUI(simGuid))
            {
                dialog.Init();
                dialog.StartModal();
                toCall = dialog.SimToCall;
            }
        }
    }
}
