/*
 * Shows the current sim's reward traits in an item grid along with current and total lifetime
 * points, and plays a staged animation when a wish is fulfilled. `OnPromiseFulfilled` only records
 * the wish and sets a flag that freezes the point captions. `TriggerWishFulfilledEffect` then
 * starts step 1 of `PlayFulfillPromiseEffectStep`. Each later step schedules the next on a
 * simulator task, while `IncrementPointsOverTimeToTarget` counts the captions up and then starts
 * step 3; step 5 clears the flag and refreshes the points. `KillFulfillPromiseEffects` cancels the
 * stored tasks, hides every effect window at once and resets that state. Sim, trait and mood
 * handlers are attached only while the panel is visible.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    #region RewardTraitsPanel
    internal class RewardTraitsPanel : Panel
    {
        /// <summary>
        /// Owns the loaded panel layout between `Load` and `Unload`; it is null before `Load` and
        /// after `Unload`.
        /// </summary>
        static Layout sLayout = null;
        /// <summary>
        /// Set in `Init` and cleared in `Dispose`, so `Instance` is null while no panel is
        /// initialized.
        /// </summary>
        static RewardTraitsPanel sInstance = null;

        IHudModel mHudModel = null;
        ItemGrid mRewardsItemGrid = null;
        Text mCurrentPoints = null;
        Text mTotalPoints = null;
        ModulateEffect mCurrentPointsModulateEffect = null;
        Window mCurrentPointsFrameEffectWin = null;
        Text mNoneOwnedText = null;

        float mTextModulateEffectDuration = 0f;

        FadeEffect mCurrentPointsFrameFadeEffect = null;
        float mCurrentPointsFrameFadeEffectDuration = 0f;

        Window mMovingHighlightEffectWin = null;
        WindowBase mTreasureChestWin = null;
        float mMovingHighlightGlideEffectDuration = 0f;
        FadeEffect mMovingHighlightFadeEffect = null;
        float mMovingHighlightFadeEffectDuration = 0f;

        Window mMainBurstEffectWin = null;
        FadeEffect mMainBurstFadeEffect = null;
        float mMainBurstFadeEffectDuration = 0f;

        Window mHorizontalBurstEffectWin = null;
        FadeEffect mHorizontalBurstFadeEffect = null;
        float mHorizontalBurstEffectDuration = 0f;

        /// <summary>
        /// Id of the latest scheduled effect-step task, or `InvalidObjectGuid` when none;
        /// `TriggerWishFulfilledEffect` refuses to start while it is set, and
        /// `KillFulfillPromiseEffects` destroys it.
        /// </summary>
        ObjectGuid mEffectOneShotFunctionTask = ObjectGuid.InvalidObjectGuid;
        /// <summary>
        /// Id of the counting task; clearing it also makes the counting loop return early without
        /// starting step 3.
        /// </summary>
        ObjectGuid mTextIncrementingOneShotFunctionTask = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// The values currently shown during the count-up; both stay -1 until step 1 copies them
        /// from the captions' `Tag` values.
        /// </summary>
        int mCurrentTotalPoints = -1;
        int mCurrentCurrentPoints = -1;

        /// <summary>
        /// The fulfilled wish whose animation is pending, kept until `TriggerWishFulfilledEffect`
        /// plays it or `KillFulfillPromiseEffects` drops it.
        /// </summary>
        IDreamAndPromise mWaitingOnDream = null;

        List<IUIRewardTrait> mEntries = null;

        /// <summary>
        /// When true, the next `PopulateTraits` shows the last trait's icon instead of hiding it;
        /// `PopulateTraits` clears it again at its end.
        /// </summary>
        bool mbForceShowLastIcon = false;
        /// <summary>
        /// While true, `UpdatePoints` and `SetTextModulateStatus` leave the captions and highlight
        /// alone so the animation controls them.
        /// </summary>
        bool mbWaitingOnWishFulfilledEffect = false;

        /// <summary>
        /// Loads the panel layout into the HUD category; the panel object itself is created from
        /// that layout, not here.
        /// </summary>
        internal static void Load()
        {
            ResourceKey key = ResourceKey.CreateUILayoutKey("HUDRewardTraitsPanel", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.NewHUD);
        }

        /// <summary>
        /// Shuts down and disposes the layout once; calling it again with no layout loaded does
        /// nothing.
        /// </summary>
        internal static void Unload()
        {
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        /// <summary>
        /// The last entry's grid cell gives the screen position of the newest trait: with 3
        /// entries, index 2 maps cell 2's top-left to screen space. Returns `Vector2.Invalid` when
        /// there are no entries or the grid holds fewer cells than entries.
        /// </summary>
        internal Vector2 GetGlobalPositionForLastFilledRewardSlot()
        {
            int index = mEntries.Count - 1;
            if (index >= 0 && index < mRewardsItemGrid.Count)
            {
                WindowBase win = mRewardsItemGrid.Items[index].mWin;
                return win.WindowToScreen(Vector2.Zero);
            }
            else
            {
                return Vector2.Invalid;
            }
        }

        internal static RewardTraitsPanel Instance
        {
            get
            {
                return sInstance;
            }
        }

        /// <summary>
        /// Child window IDs are `Base` plus a fixed offset, so `CurrentPoints` is `Base` + 5 and
        /// `TreasureChestWindow` is `Base` + 0x220.
        /// </summary>
        enum ControlIDs : int
        {
            Close = 0x5D4E1C01,

            Base                    = 0x2FA51C00,
            CurrentRewardsGrid      = Base + 0x1,
            CurrentPoints           = Base + 0x5,
            TotalPoints             = Base + 0x6,
            PurchaseButton          = Base + 0x7,
            TextNoneOwned           = Base + 0x8,


            EntryTooltipMask        = Base + 0x10,
            EntryIcon               = Base + 0x11,
            CheatClickWindow        = Base + 0x20,
            MovingHighlightEffectWin= Base + 0x30,
            MainBurstEffectWin      = Base + 0x31,
            HorizontalBurstEffectWin= Base + 0x32,
            TotalPointsFrameEffectWin=Base + 0x33,
            TreasureChestWindow     = Base + 0x220,
        }

        public RewardTraitsPanel(uint winHandle)
        : base(winHandle)
        {
            mHudModel = HudController.Instance.Model;
        }

        /// <summary>
        /// Reads effects by index, so the layout must supply them in a fixed order. Current points
        /// needs a `ModulateEffect` first, the highlight window a `GlideEffect` then a
        /// `FadeEffect`, and each burst window a `FadeEffect` at index 1. The durations are cached
        /// because `KillFulfillPromiseEffects` sets them to zero and each later use restores them.
        /// </summary>
        public override void Init()
        {
            sInstance = this;

            base.Init();

            mRewardsItemGrid = GetChildByID((uint)ControlIDs.CurrentRewardsGrid, true) as ItemGrid;
            Button purchaseButton = GetChildByID((uint)ControlIDs.PurchaseButton, true) as Button;
            purchaseButton.Click += OnPurchaseClick;
            mTotalPoints = GetChildByID((uint)ControlIDs.TotalPoints, true) as Text;
            mCurrentPoints = GetChildByID((uint)ControlIDs.CurrentPoints, true) as Text;
            mCurrentPointsModulateEffect = mCurrentPoints.EffectList[0] as ModulateEffect;
            mCurrentPointsFrameEffectWin = GetChildByID((uint)ControlIDs.TotalPointsFrameEffectWin, true) as Window;
            mCurrentPointsFrameFadeEffect = mCurrentPointsFrameEffectWin.EffectList[0] as FadeEffect;
            mCurrentPointsFrameFadeEffectDuration = mCurrentPointsFrameFadeEffect.Duration;
            mNoneOwnedText = GetChildByID((uint)ControlIDs.TextNoneOwned, true) as Text;

            mTextModulateEffectDuration = mCurrentPointsModulateEffect.Duration;

            mMovingHighlightEffectWin = GetChildByID((uint)ControlIDs.MovingHighlightEffectWin, true) as Window;
            mMovingHighlightGlideEffectDuration = (mMovingHighlightEffectWin.EffectList[0] as GlideEffect).Duration;
            mMovingHighlightFadeEffect = mMovingHighlightEffectWin.EffectList[1] as FadeEffect;
            mMovingHighlightFadeEffectDuration = mMovingHighlightFadeEffect.Duration;

            mMainBurstEffectWin = GetChildByID((uint)ControlIDs.MainBurstEffectWin, true) as Window;
            mMainBurstFadeEffect = mMainBurstEffectWin.EffectList[1] as FadeEffect;
            mMainBurstFadeEffectDuration = mMainBurstFadeEffect.Duration;

            mHorizontalBurstEffectWin = GetChildByID((uint)ControlIDs.HorizontalBurstEffectWin, true) as Window;
            mHorizontalBurstFadeEffect = mHorizontalBurstEffectWin.EffectList[1] as FadeEffect;
            mHorizontalBurstEffectDuration = mHorizontalBurstFadeEffect.Duration;

            mTreasureChestWin = GetChildByID((uint)ControlIDs.TreasureChestWindow, true);

            // Sim, trait and mood handlers are attached here only if the panel starts visible;
            // `OnVisibilityChange` attaches them when it is shown later.
            if (Visible)
            {
                PopulateTraits();

                mHudModel.SimChanged += OnSimChanged;
                mHudModel.RewardTraitsChanged += PopulateTraits;
                mHudModel.SimMoodValueChanged += OnMoodValueChanged;
            }

            // Point updates stay subscribed for the panel's whole life, whether visible or not.
            UpdatePoints();
            mHudModel.LifetimePointsChanged += UpdatePoints;

            if (Responder.Instance.DreamsAndPromisesModel != null)
            {
                Responder.Instance.DreamsAndPromisesModel.FulfillPromise += OnPromiseFulfilled;
            }

            VisibilityChange += OnVisibilityChange;

            // The cheat handler is wired only if cheats are enabled when `Init` runs, and
            // `OnCheatClick` checks again on every click.
            Window CheatClickWindow = GetChildByID((uint)ControlIDs.CheatClickWindow, true) as Window;
            if (CheatClickWindow != null && mHudModel.CheatsEnabled)
            {
                CheatClickWindow.MouseDown += OnCheatClick;
            }
        }

        /// <summary>
        /// Stops the scheduled effect and counting tasks before detaching handlers, since those
        /// tasks touch this panel's windows. The sim, trait and mood handlers may not be attached
        /// if the panel was never shown.
        /// </summary>
        public override void Dispose()
        {
            KillFulfillPromiseEffects();

            mHudModel.SimChanged -= OnSimChanged;
            mHudModel.RewardTraitsChanged -= PopulateTraits;
            mHudModel.LifetimePointsChanged -= UpdatePoints;
            mHudModel.SimMoodValueChanged -= OnMoodValueChanged;

            if (Responder.Instance.DreamsAndPromisesModel != null)
            {
                Responder.Instance.DreamsAndPromisesModel.FulfillPromise -= OnPromiseFulfilled;
            }

            sInstance = null;

            base.Dispose();
        }

        /// <summary>
        /// Each caption's `Tag` keeps the shown value as an int, which step 1 of the wish effect
        /// casts back as its starting point. While the effect runs, the captions stay at their old
        /// values; step 5 and `KillFulfillPromiseEffects` call this again to catch up.
        /// </summary>
        private void UpdatePoints()
        {
            if (!mbWaitingOnWishFulfilledEffect)
            {
                mTotalPoints.Caption = EAText.GetNumberString(mHudModel.TotalLifetimePoints);
                mTotalPoints.Tag = mHudModel.TotalLifetimePoints;
                mTotalPoints.AutoSize(false);

                mCurrentPoints.Caption = EAText.GetNumberString(mHudModel.CurrentLifetimePoints);
                mCurrentPoints.Tag = mHudModel.CurrentLifetimePoints;
                mCurrentPoints.AutoSize(false);

                mTreasureChestWin.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/HUD/RewardTraitsPanel:TreasureChestTooltip", mHudModel.TotalLifetimePoints);
            }
        }

        /// <summary>
        /// Rebuilds the grid from scratch on every call and loads one entry layout per trait. The
        /// last added icon stays hidden unless forced, so it can be shown later by
        /// `OnZoopFinished`. For example, 3 traits give `majorWiset` = 2, so icons 0 and 1 show and
        /// icon 2 is hidden. `count` rises only for entries actually added, so a failed layout
        /// shifts which entry counts as last.
        /// </summary>
        private void PopulateTraits()
        {
            mRewardsItemGrid.Clear();
            mEntries = mHudModel.CurrentSimsRewardTraits;
            if (mEntries.Count != 0)
            {
                mNoneOwnedText.Visible = false;
                int count = 0;
                int majorWiset = (mEntries.Count - 1);
                foreach (IUIRewardTrait entry in mEntries)
                {
                    ResourceKey lkey = ResourceKey.CreateUILayoutKey("HUDRewardTraitsPanelEntry", 0);
                    Layout layout = UIManager.LoadLayout(lkey);
                    if (layout != null)
                    {
                        Window win = layout.GetWindowByExportID(1) as Window;
                        if (win != null)
                        {
                            Window IconWin = win.GetChildByID((uint)ControlIDs.EntryIcon, true) as Window;
                            ImageDrawable IconDraw = IconWin.Drawable as ImageDrawable;
                            IconDraw.Image = UIManager.LoadUIImage(entry.ImageKey);
                            IconWin.Invalidate();
                            IconWin.Visible = mbForceShowLastIcon ? true : (count != majorWiset);

                            Window maskWin = win.GetChildByID((uint)ControlIDs.EntryTooltipMask, true) as Window;
                            maskWin.Visible = true;
                            maskWin.Tag = entry;
                            // The mask window carries the trait in `Tag`, and `CreateTraitTooltip`
                            // reads it back from there.
                            maskWin.CreateTooltipCallbackFunction = CreateTraitTooltip;
                            mRewardsItemGrid.AddItem(new ItemGridCellItem(win, entry));
                            count++;
                        }
                    }
                }
            }
            else
            {
                mNoneOwnedText.Visible = true;
            }

            mbForceShowLastIcon = false;
        }

        /// <summary>
        /// Builds a title-and-description tooltip for the trait stored on the hovered mask window,
        /// or returns null when the tag is not a trait. The position is moved left by half the
        /// tooltip's width and up by its full height, so a 200×60 tooltip shifts 100 left and 60
        /// up.
        /// </summary>
        private Tooltip CreateTraitTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
        {
            IUIRewardTrait trait = parent.Tag as IUIRewardTrait;
            if (trait != null)
            {
                TitleDescriptionTooltip tooltip = new TitleDescriptionTooltip(trait.Name, trait.Description);

                tooltipPosition.x -= (tooltip.TooltipWindow.Area.Width / 2.0f);
                tooltipPosition.y -= tooltip.TooltipWindow.Area.Height;

                //Check to see if we went off the screen
                Vector2 windowTopLeft = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.TopLeft);
                Vector2 windowBottomRight = UIManager.GetUITopWindow().Parent.WindowToScreen(UIManager.GetUITopWindow().Area.BottomRight);
                Rect windowBounds = new Rect(windowTopLeft, windowBottomRight);

                Vector2 tooltipSize = tooltipPosition + new Vector2(tooltip.TooltipWindow.Area.Width, tooltip.TooltipWindow.Area.Height);
                Vector2 parentTooltipSize = tooltip.TooltipWindow.Parent.WindowToScreen(tooltipSize);
                Rect tooltipBounds = new Rect(tooltipPosition, parentTooltipSize);

                // Only overflow past the right edge is corrected: a right edge at 1300 against a
                // window edge at 1280 moves the tooltip 20 to the left.
                if (tooltipBounds.BottomRight.x > windowBounds.BottomRight.x)
                {
                    tooltipPosition.x = tooltipBounds.TopLeft.x - (tooltipBounds.BottomRight.x - windowBounds.BottomRight.x);
                }

                return tooltip;
            }

            return null;
        }

        /// <summary>
        /// Runs on the simulator task queued by `OnPurchaseClick`, not inside the click handler.
        /// </summary>
        protected void DialogTask()
        {
            RewardTraitsShopDialog.Show();
        }

        /// <summary>
        /// The frame window's visibility is the current on/off state, so the effects are
        /// retriggered only when the state flips. A mood equal to the threshold counts as on, for
        /// example 80 against 80. Durations are restored first because `KillFulfillPromiseEffects`
        /// may have set them to zero.
        /// </summary>
        private void SetTextModulateStatus(SimInfo info)
        {
            if (!mbWaitingOnWishFulfilledEffect && info != null)
            {
                bool ModulateText = (float)info.mMoodValue >= (float)mHudModel.MoodValueLifetimeRewards;
                if (ModulateText != mCurrentPointsFrameEffectWin.Visible)
                {
                    mCurrentPointsModulateEffect.Duration = mTextModulateEffectDuration;
                    mCurrentPointsModulateEffect.TriggerEffect(!ModulateText);

                    mCurrentPointsFrameFadeEffect.Duration = mCurrentPointsFrameFadeEffectDuration;
                    mCurrentPointsFrameEffectWin.Visible = ModulateText;
                }
            }
        }

        /// <summary>
        /// Ignores mood changes for any sim other than the current one.
        /// </summary>
        private void OnMoodValueChanged(SimInfo info)
        {
            if (info != null && info == mHudModel.GetCurrentSimInfo())
            {
                SetTextModulateStatus(info);
            }
        }

        /// <summary>
        /// Reveals the icon of each grid entry whose trait `Name` equals the string tag; null,
        /// empty or non-string tags do nothing.
        /// </summary>
        public void OnZoopFinished(object zoopTag)
        {
            string rewardTag = zoopTag as string;
            if (!string.IsNullOrEmpty(rewardTag))
            {
                foreach (ItemGridCellItem win in mRewardsItemGrid.Items)
                {
                    IUIRewardTrait entry = win.mTag as IUIRewardTrait;
                    if (entry != null && rewardTag.Equals(entry.Name))
                    {
                        Window maskWin = win.mWin.GetChildByID((uint)ControlIDs.EntryIcon, true) as Window;
                        maskWin.Visible = true;
                    }
                }
            }
        }
        #region Events
        /// <summary>
        /// Marks the click handled and shows the dialog from a separate simulator task.
        /// </summary>
        private void OnPurchaseClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            Simulator.AddObject(new OneShotFunctionTask(DialogTask));
            eventArgs.Handled = true;
        }

        /// <summary>
        /// Cancels any wish animation belonging to the previous sim. It then forces the last icon
        /// visible, because no reveal is pending for the newly selected sim.
        /// </summary>
        private void OnSimChanged(ObjectGuid objectGuid)
        {
            KillFulfillPromiseEffects();
            mbForceShowLastIcon = true;
            PopulateTraits();
            UpdatePoints();
            SetTextModulateStatus(mHudModel.GetCurrentSimInfo());
        }

        /// <summary>
        /// Needs Ctrl held during the mouse-down as well as cheats being enabled.
        /// </summary>
        private void OnCheatClick(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if ((eventArgs.Modifiers & Modifiers.kModifierMaskControl) != 0 && mHudModel.CheatsEnabled)
            {
                mHudModel.IncreaseLifetimeHappiness();
            }
        }

        /// <summary>
        /// Detaches first so repeated show events never attach the handlers twice. While hidden,
        /// the panel gets no sim, trait or mood updates, so showing it repopulates the grid and
        /// rechecks the mood highlight.
        /// </summary>
        private void OnVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs eventArgs)
        {
            mHudModel.SimChanged -= OnSimChanged;
            mHudModel.RewardTraitsChanged -= PopulateTraits;
            mHudModel.SimMoodValueChanged -= OnMoodValueChanged;

            if (eventArgs.Visible)
            {
                mbForceShowLastIcon = true;
                PopulateTraits();

                mHudModel.SimChanged += OnSimChanged;
                mHudModel.RewardTraitsChanged += PopulateTraits;
                mHudModel.SimMoodValueChanged += OnMoodValueChanged;
                SetTextModulateStatus(mHudModel.GetCurrentSimInfo());
            }
        }

        /// <summary>
        /// Only records the wish and freezes the point captions; the animation waits for
        /// `TriggerWishFulfilledEffect`.
        /// </summary>
        private void OnPromiseFulfilled(IDreamAndPromise dream)
        {
            mbWaitingOnWishFulfilledEffect = true;
            mWaitingOnDream = dream;
        }
        #endregion Events

        /// <summary>
        /// Runs only with a pending wish and no effect step already scheduled. If any info tab is
        /// open, it first sends the wish icons toward the reward-traits tab. A major wish switches
        /// to that tab and starts step 1 after 0.5 seconds. A minor wish with another tab showing
        /// cancels the animation, which also unfreezes the points. On the reward-traits tab, step 1
        /// runs at once.
        /// </summary>
        internal void TriggerWishFulfilledEffect()
        {
            if (mbWaitingOnWishFulfilledEffect && mWaitingOnDream != null && mEffectOneShotFunctionTask == ObjectGuid.InvalidObjectGuid)
            {
                if (HudController.InfoState != InfoState.None)
                {
                    StartWishFulfilledZoop(mWaitingOnDream);
                }

                if (HudController.InfoState != InfoState.RewardTraits)
                {
                    if (mWaitingOnDream.IsMajorWish)
                    {
                        HudController.SetInfoState(InfoState.RewardTraits);
                        Simulator.AddObject(new OneShotFunctionWithParams(PlayFulfillPromiseEffectStep, 1, Sims3.SimIFace.StopWatch.TickStyles.Seconds, 0.5f));
                    }
                    else
                    {
                        KillFulfillPromiseEffects();
                    }
                }
                else
                {
                    PlayFulfillPromiseEffectStep(1);
                }
            }
        }

        /// <summary>
        /// The icons fly from 50 units above to a point 10 units right of the reward-traits tab
        /// position. An invalid key gives a null image; a zero instance id or one of the listed
        /// type ids uses a thumbnail image, and any other key loads a UI image.
        /// </summary>
        private void StartWishFulfilledZoop(IDreamAndPromise wish)
        {
            if (wish != null)
            {
                Vector2 dest = Navigation.Instance.GetGlobalPositionForInfoStateTab(InfoState.RewardTraits);
                dest.x += 10f;
                Vector2 src = new Vector2(dest.x, dest.y - 50f);

                UIImage srcImage = null;
                UIImage destImage = null;
                ThumbnailKey key = wish.PrimaryIcon;
                if (key == ThumbnailKey.kInvalidThumbnailKey)
                {
                    srcImage = null;
                }
                else
                {
                    if (key.mDescKey.InstanceId == 0 || key.mDescKey.TypeId == 0x01661233 || key.mDescKey.TypeId == 0x025ED6F4)
                    {
                        srcImage = UIManager.GetThumbnailImage(key);
                    }
                    else
                    {
                        srcImage = UIManager.LoadUIImage(key.mDescKey);
                    }
                }

                key = wish.SecondaryIcon;
                if (key == ThumbnailKey.kInvalidThumbnailKey)
                {
                    destImage = null;
                }
                else
                {
                    if (key.mDescKey.InstanceId == 0)
                    {
                        destImage = UIManager.GetThumbnailImage(key);
                    }
                    else
                    {
                        destImage = UIManager.LoadUIImage(key.mDescKey);
                    }
                }

                // The completion callback is a no-op, so finishing this flight reveals no grid
                // icon.
                IconZoop.Zoop(destImage, srcImage, src, dest, false, wish, OnZoopFinishedDoNothing, true);
            }
        }

        private void OnZoopFinishedDoNothing(object obj)
        {
        }

        /// <summary>
        /// Steps one animation stage at a time and each step schedules the next. Step 1 schedules
        /// step 2 after the glide duration and separately starts the counting task, which calls
        /// step 3 when it finishes. Step 3 leads to 4 after the main burst fade, and 4 leads to 5
        /// after the horizontal burst. Unknown step numbers do nothing.
        /// </summary>
        private void PlayFulfillPromiseEffectStep(object stepObj)
        {
            int step = (int)stepObj;
            switch (step)
            {
                case 1: // Start highlight
                    mCurrentPointsModulateEffect.Duration = mTextModulateEffectDuration;
                    mCurrentPointsModulateEffect.TriggerEffect(false);

                    mMovingHighlightFadeEffect.Duration = mMovingHighlightFadeEffectDuration;
                    mMovingHighlightEffectWin.Visible = true;
                    // Each step overwrites this id, so it always names only the most recent
                    // scheduled step, which is the one `KillFulfillPromiseEffects` can destroy.
                    mEffectOneShotFunctionTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayFulfillPromiseEffectStep, 2, Sims3.SimIFace.StopWatch.TickStyles.Seconds, mMovingHighlightGlideEffectDuration));

                    mCurrentPoints.AutoSize(false);
                    mTotalPoints.AutoSize(false);

                    mCurrentPointsFrameFadeEffect.Duration = mCurrentPointsFrameFadeEffectDuration;
                    mCurrentPointsFrameEffectWin.Visible = true;
                    
                    // These casts need the `Tag` values to hold ints, which `UpdatePoints` and the
                    // counting loop always store.
                    mCurrentCurrentPoints = (int)mCurrentPoints.Tag;
                    mCurrentTotalPoints = (int)mTotalPoints.Tag;

                    // For example, 1000 shown against 1500 in the model gives 250 points per
                    // second. The same rate drives the current-points counter.
                    float lifetimePointRatePerSec = (mHudModel.TotalLifetimePoints - mCurrentTotalPoints) / 2f; //remaining points, over 2 secs
                    mTextIncrementingOneShotFunctionTask = Simulator.AddObject(new OneShotFunctionWithParams(IncrementPointsOverTimeToTarget, lifetimePointRatePerSec));
                    break;
                case 2: // end highlight
                    mMovingHighlightFadeEffect.Duration = mMovingHighlightFadeEffectDuration;
                    mMovingHighlightEffectWin.Visible = false;
                    break;
                case 3: // start burst
                    mMainBurstFadeEffect.Duration = mMainBurstFadeEffectDuration;
                    mMainBurstEffectWin.Visible = true;
                    mEffectOneShotFunctionTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayFulfillPromiseEffectStep, 4, Sims3.SimIFace.StopWatch.TickStyles.Seconds, mMainBurstFadeEffectDuration));
                    break;
                case 4: // start horizontal burst
                    mHorizontalBurstFadeEffect.Duration = mHorizontalBurstEffectDuration;
                    mHorizontalBurstEffectWin.Visible = true;
                    mEffectOneShotFunctionTask = Simulator.AddObject(new OneShotFunctionWithParams(PlayFulfillPromiseEffectStep, 5, Sims3.SimIFace.StopWatch.TickStyles.Seconds, mHorizontalBurstEffectDuration));
                    break;
                case 5: // end burst
                    mMainBurstFadeEffect.Duration = mMainBurstFadeEffectDuration;
                    mMainBurstEffectWin.Visible = false;
                    mHorizontalBurstFadeEffect.Duration = mHorizontalBurstEffectDuration;
                    mHorizontalBurstEffectWin.Visible = false;

                    mCurrentPointsModulateEffect.Duration = mTextModulateEffectDuration;
                    mCurrentPointsModulateEffect.TriggerEffect(true);

                    mCurrentPointsFrameFadeEffect.Duration = mCurrentPointsFrameFadeEffectDuration;
                    mCurrentPointsFrameEffectWin.Visible = false;

                    // Clearing the task id and the flag lets a new wish trigger again and lets
                    // `UpdatePoints` write the final model values.
                    mEffectOneShotFunctionTask = ObjectGuid.InvalidObjectGuid;
                    mbWaitingOnWishFulfilledEffect = false;

                    UpdatePoints();

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Counts both captions up on each simulator tick while both stay below their targets,
        /// stopping as soon as either reaches its target. At 250 per second, 1.2 seconds after
        /// starting from 1000, the total shows 1300. If the totals already match, the loop is
        /// skipped and step 3 starts at once.
        /// </summary>
        private void IncrementPointsOverTimeToTarget(object ratePerSecObj)
        {
            float ratePerSec = (float)ratePerSecObj;
            StopWatch timer = StopWatch.Create(StopWatch.TickStyles.Seconds);
            timer.Start();
            int startCurrentPoints = mCurrentCurrentPoints;
            int startTotalPoints = mCurrentTotalPoints;

            while (mCurrentCurrentPoints < mHudModel.CurrentLifetimePoints && mCurrentTotalPoints < mHudModel.TotalLifetimePoints)
            {
                float currentTimeSec = timer.GetElapsedTimeFloat();

                // Elapsed time since the start drives the count, so it follows real time, not the
                // frame rate, and Min keeps it from overshooting.
                mCurrentCurrentPoints = (int)Math.Min(startCurrentPoints + ratePerSec * currentTimeSec, mHudModel.CurrentLifetimePoints);
         
                mCurrentPoints.Caption = EAText.GetNumberString(mCurrentCurrentPoints);
                mCurrentPoints.Tag = mCurrentCurrentPoints;
                mCurrentPoints.AutoSize(false);

                mCurrentTotalPoints = (int)Math.Min(startTotalPoints + ratePerSec * currentTimeSec, mHudModel.TotalLifetimePoints);
                
                mTotalPoints.Caption = EAText.GetNumberString(mCurrentTotalPoints);
                mTotalPoints.Tag = mCurrentTotalPoints;
                mTotalPoints.AutoSize(false);

                // When the task id was cleared, the loop returns without starting step 3;
                // otherwise `Sleep(0)` yields until the next tick.
                if (mTextIncrementingOneShotFunctionTask != ObjectGuid.InvalidObjectGuid)
                {
                    Simulator.Sleep(0);
                }
                else
                {
                    return;
                }
            }

            mTextIncrementingOneShotFunctionTask = ObjectGuid.InvalidObjectGuid;
            PlayFulfillPromiseEffectStep(3);
        }

        /// <summary>
        /// Zeroing each duration before hiding makes the windows and text effects snap off rather
        /// than fade. It then drops the pending wish, clears the freeze flag and writes the model's
        /// current points into the captions.
        /// </summary>
        private void KillFulfillPromiseEffects()
        {
            if (mEffectOneShotFunctionTask != ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DestroyObject(mEffectOneShotFunctionTask);
                mEffectOneShotFunctionTask = ObjectGuid.InvalidObjectGuid;
            }

            if (mTextIncrementingOneShotFunctionTask != ObjectGuid.InvalidObjectGuid)
            {
                Simulator.DestroyObject(mTextIncrementingOneShotFunctionTask);
                mTextIncrementingOneShotFunctionTask = ObjectGuid.InvalidObjectGuid;
            }

            mMovingHighlightFadeEffect.Duration = 0f;
            mMovingHighlightEffectWin.Visible = false;
            mMainBurstFadeEffect.Duration = 0f;
            mMainBurstEffectWin.Visible = false;
            mHorizontalBurstFadeEffect.Duration = 0f;
            mHorizontalBurstEffectWin.Visible = false;

            mCurrentPointsModulateEffect.Duration = 0f;
            mCurrentPointsModulateEffect.TriggerEffect(true);

            mCurrentPointsFrameFadeEffect.Duration = 0f;
            mCurrentPointsFrameEffectWin.Visible = false;

            mbWaitingOnWishFulfilledEffect = false;
            mWaitingOnDream = null;

            UpdatePoints();
        }
    }
    #endregion RewardTraitsPanel
}
