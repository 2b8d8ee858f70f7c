/*
 * Drives the HUD's row of info-state tab buttons. Load builds the layout, and Init registers this
 * window as the shared instance, collects one button per tab ID from Simology to Motives into
 * mInfoStateButtons and caches their tooltips. Clicks turn a button's ID offset into an InfoState
 * and pass it to HudController.InternalSetInfoState, while InfoStateChange marks the matching tab
 * as selected and shows or hides the background. Changes of sim or age enable, disable and retitle
 * the Career, Opportunities and Skills tabs for toddlers, pets and EP11 robots, moving an active
 * tab back to Simology when it gets disabled. Dispose detaches every handler that Init attached
 * and clears the instance.
 */
using Sims3.Gameplay;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Sims3.UI.Hud;
using Sims3.UI.Lot;
using System.Runtime.CompilerServices;

namespace Sims3.UI.Hud
{
	public class Navigation : Window
	{
        /// <summary>
        /// Set in Init and cleared by Dispose and Unload, so it is null before Init runs and after
        /// either teardown.
        /// </summary>
        static public Navigation Instance
        {
            get 
            {
                return sInstance;
            }
        }

        /// <summary>
        /// The eight tab IDs are consecutive, so an ID minus InfoStateFirst gives an index from 0
        /// to 7. That index is used both to reach mInfoStateButtons and as an InfoState value; for
        /// example, Skills 0x1BA48C03 gives 3. The code's casts of InfoState to an array index
        /// depend on InfoState numbering its tabs in this same order.
        /// </summary>
        private enum ControlIDs : int
        {
            Base                 = 0x1BA48C00,
        
            Simology             = 0x1BA48C01,
            Career               = 0x1BA48C02,
            Skills               = 0x1BA48C03,
            RewardTraits         = 0x1BA48C04,
            Relationships        = 0x1BA48C05,
            Inventory            = 0x1BA48C06,
            Opportunities        = 0x1BA48C07,
            Motives              = 0x1BA48C08,
            
            InfoStateFirst       = Simology,
            InfoStateLast        = Motives,

			BackgroundWin        = 0x1BA48C20,
        }
        private const float kFlashCycleTime = 5.0f;

        /// <summary>
        /// Layout created by Load and released by Unload; because it is static, only one navigation
        /// layout is tracked at a time.
        /// </summary>
        private static Layout sLayout;

        static Navigation sInstance;

        IHudModel mHudModel = null;

        /// <summary>
        /// Sized for exactly the eight IDs from InfoStateFirst to InfoStateLast; an entry stays
        /// null if the layout has no Button with that ID.
        /// </summary>
        private Button[] mInfoStateButtons = new Button[8];
        private Window mBackgroundWin;

        /// <summary>
        /// Holds the state the panel showed when ToggleVisible last hid it. None means the panel
        /// has not been hidden yet, so the next open falls back to Simology.
        /// </summary>
        private InfoState mOldInfoState = InfoState.None;

        /// <summary>
        /// Default tooltips are read from the layout in Init and the localized alternates are
        /// loaded once, so OnSimAgeChanged can switch between sim, pet and robot wording by
        /// assignment alone.
        /// </summary>
        private string mSimologyTooltipText = string.Empty;
        private string mPetologyTooltipText = string.Empty;
        private string mOpportunitySimTooltipText = string.Empty;
        private string mOpportunityPetTooltipText = string.Empty;
        private string mOpportunityRobotLockedTooltipText = string.Empty;
        private string mSkillsTooltipText = string.Empty;
        private string mSkillsRobotLockedTooltipText = string.Empty;

        /// <summary>
        /// Only loads the HUDNavigation layout into the new-HUD category; Instance is set later,
        /// when Init runs, not here.
        /// </summary>
        static internal void Load()
        {

            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDNavigation", 0);
            sLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.NewHUD);
        }

        /// <summary>
        /// Clears the instance before releasing the layout. Shutdown runs before Dispose, and the
        /// null check means a repeated call skips the release.
        /// </summary>
        static internal void Unload()
        {
            sInstance = null;
            if (sLayout != null)
            {
                sLayout.Shutdown();
                sLayout.Dispose();
                sLayout = null;
            }
        }

        /// <summary>
        /// The Career tab is updated only when careers apply: outside vacation and the future
        /// world, or in the future world when the model reports a valid career there, or whenever
        /// the selected sim is an EP11 robot. Other tabs are updated whenever their button exists.
        /// For example, on vacation with a human sim a Career tooltip is ignored, while a Skills
        /// tooltip is applied.
        /// </summary>
        public void UpdateInfoTooltip(InfoState state, string tooltipText)
        {
            bool ShowButton = (!GameUtils.IsOnVacation() && !GameUtils.IsFutureWorld());
            if (GameUtils.IsFutureWorld())
            {
                ShowButton = mHudModel.IsValidFutureWorldCareer();
            }

            if (state != InfoState.Career || ShowButton  || mHudModel.isSelectedSimAnEP11Robot())
            {
                Button button = mInfoStateButtons[(int)state];
                if (button != null)
                {
                    button.TooltipText = tooltipText;
                }
            }
        }

        /// <summary>
        /// Uses the same Career gate as UpdateInfoTooltip, without the robot exception. The icon
        /// goes into layer 1 of the button's MultiDrawable; nothing changes if the drawable is not
        /// a MultiDrawable or if that layer is not an IconDrawable.
        /// </summary>
        public void UpdateInfoIcon(InfoState state, ResourceKey resourKey, ThumbnailSize thumbSize)
        {
            bool ShowButton = (!GameUtils.IsOnVacation() && !GameUtils.IsFutureWorld());
            if (GameUtils.IsFutureWorld())
            {
                ShowButton = mHudModel.IsValidFutureWorldCareer();
            }

            if (state != InfoState.Career || ShowButton)
            {
                Button button = mInfoStateButtons[(int)state];
                if (button != null)
                {
                    ThumbnailKey key = new ThumbnailKey(resourKey, thumbSize);
		            UIImage uIImageFromThumbnailKey = UIUtils.GetUIImageFromThumbnailKey(key);

                    MultiDrawable multiDrawable = button.Drawable as MultiDrawable;
		            if (multiDrawable != null)
		            {
			            IconDrawable iconDrawable = multiDrawable[1u] as IconDrawable;
			            if (iconDrawable != null)
			            {
				            iconDrawable.Image = uIImageFromThumbnailKey;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the screen position of the tab's top-left corner, or Vector2.Invalid if the
        /// button is missing. The reward shop adds 10 to x to aim its flying icon at the tab.
        /// </summary>
        public Vector2 GetGlobalPositionForInfoStateTab(InfoState state)
        {
            Button button = mInfoStateButtons[(int)state];
            if (button != null)
            {
               return button.WindowToScreen(Vector2.Zero);
            }
            return Vector2.Invalid;
        }

        /// <summary>
        /// Only caches the HUD model, so HudController.Instance must already exist; buttons and
        /// handlers are wired up in Init.
        /// </summary>
        public Navigation(uint winHandle) : base(winHandle)
        {
            mHudModel = HudController.Instance.Model;
        }

        public override void Init()
        {
            // Set before base.Init runs, so Instance is already non-null during base
            // initialization.
            Navigation.sInstance = this;

            base.Init();
            // Walks the tab IDs from Simology to Motives; an ID minus InfoStateFirst gives the
            // array slot, so 0x1BA48C06 lands in slot 5, Inventory.
            for (uint id = (uint)ControlIDs.InfoStateFirst; id <= (uint)ControlIDs.InfoStateLast; id++)
            {
                uint index = id - (uint)ControlIDs.InfoStateFirst;
                mInfoStateButtons[index] = GetChildByID(id, true) as Button;
                if (mInfoStateButtons[index] != null)
                {
                    mInfoStateButtons[index].Click += OnNavButtonClick;
                }
            }

            // Slots 0, 6 and 2 are Simology, Opportunities and Skills. Their layout tooltips are
            // saved as the defaults that ordinary sims get back, which requires those three
            // buttons to exist at this point.
            mSimologyTooltipText = mInfoStateButtons[0].TooltipText;
            mPetologyTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:Petology", new object[0]);
            mOpportunitySimTooltipText = mInfoStateButtons[6].TooltipText;
            mOpportunityPetTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:PetOpportunityDisallowed", new object[0]);
            mOpportunityRobotLockedTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:RobotOpportunityDisallowed", new object[0]);
            mSkillsTooltipText = mInfoStateButtons[2].TooltipText;
            mSkillsRobotLockedTooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:RobotSkillsDisallowed", new object[0]);

            // Background panel, shown while a tab is selected and hidden when the state is None.
            mBackgroundWin = GetChildByID((uint)ControlIDs.BackgroundWin, true) as Window;

            // Each subscription here is removed in Dispose.
            mHudModel.SimAgeChanged += new SimChangedCallback(OnSimAgeChanged);
            mHudModel.SimChanged += new SimChangedCallback(OnSimChanged);
            HudController.Instance.InfoStateChange += new HudController.InfoStateChangeHandler(OnInfoStateChange);
            HudController.InfoStateFlash += new HudController.InfoStateFlashHandler(OnInfoStateFlash);
        }

        /// <summary>
        /// A change of selected sim is handled exactly like an age change, so every tab is
        /// re-evaluated for the new sim.
        /// </summary>
        void OnSimChanged(ObjectGuid objectGuid)
        {
            OnSimAgeChanged(objectGuid);
        }

        /// <summary>
        /// Acts only when the event concerns the sim the HUD currently shows; other guids are
        /// ignored. There are three cases: toddler-or-younger or pet, EP11 robot, and everyone
        /// else. Whenever a tab it disables is the active one, that tab is deselected and the state
        /// returns to Simology.
        /// </summary>
        void OnSimAgeChanged(ObjectGuid objGuid)
        {
            SimInfo info = mHudModel.GetCurrentSimInfo();
            if (info != null)
            {
                if (info.mGuid == objGuid)
                {
                    ISimDescription desc = mHudModel.GetSimDescription();
                    if (desc != null)
                    {
                        // Toddlers and pets lose Opportunities; pets also lose Career and get pet
                        // wording on Simology and Opportunities. Skills is re-enabled with its
                        // default tooltip, which undoes any lock the robot branch set for an
                        // earlier sim.
                        if (desc.ToddlerOrBelow || desc.IsPet)
                        {
                            mInfoStateButtons[(int)InfoState.Opportunities].Enabled = false;
                            if (HudController.Instance.IsInfoStateActive(InfoState.Opportunities))
                            {
                                mInfoStateButtons[(int)InfoState.Opportunities].Selected = false;
                                HudController.SetInfoState(InfoState.Simology);
                            }
                            if (desc.IsPet)
                            {
                                mInfoStateButtons[(int)InfoState.Career].Enabled = false;
                                mInfoStateButtons[(int)InfoState.Career].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:PetCareerDisallowed", new object[0]);
                                if (HudController.Instance.IsInfoStateActive(InfoState.Career))
                                {
                                    mInfoStateButtons[(int)InfoState.Career].Selected = false;
                                    HudController.SetInfoState(InfoState.Simology);
                                }
                                mInfoStateButtons[(int)InfoState.Simology].TooltipText = mPetologyTooltipText;
                                mInfoStateButtons[(int)InfoState.Opportunities].TooltipText = mOpportunityPetTooltipText;
                            }
                            else
                            {                               
                                // A toddler keeps Career enabled. Its tooltip comes from
                                // GetCareerTooltipString, which returns an empty string outside
                                // vacation and the future world.
                                mInfoStateButtons[(int)InfoState.Career].Enabled = true;
                                mInfoStateButtons[(int)InfoState.Career].TooltipText = GetCareerTooltipString();
                                mInfoStateButtons[(int)InfoState.Simology].TooltipText = mSimologyTooltipText;
                                mInfoStateButtons[(int)InfoState.Opportunities].TooltipText = mOpportunitySimTooltipText;
                            }
                            mInfoStateButtons[(int)InfoState.Skills].Enabled = true;
                            mInfoStateButtons[(int)InfoState.Skills].TooltipText = mSkillsTooltipText;
                            
                        }
                        else if (desc.IsEP11Bot)
                        {
                            // Robot tabs follow the model's RobotOpportunitiesEnabled,
                            // RobotCareerEnabled and RobotSkillsEnabled flags. Each disabled tab
                            // that is currently active drops back to Simology, and a locked
                            // tooltip replaces the default where one exists.
                            mInfoStateButtons[(int)InfoState.Opportunities].Enabled = mHudModel.RobotOpportunitiesEnabled;
                            if (!mInfoStateButtons[(int)InfoState.Opportunities].Enabled)
                            {
				                if ( HudController.Instance.IsInfoStateActive(InfoState.Opportunities) )
				                {
					                mInfoStateButtons[(int)InfoState.Opportunities].Selected = false;
					                HudController.SetInfoState(InfoState.Simology);
				                }
				            }
                            if (!mInfoStateButtons[(int)InfoState.Opportunities].Enabled)
                            {
                                mInfoStateButtons[(int)InfoState.Opportunities].TooltipText = mOpportunityRobotLockedTooltipText;
                            }
                            else
                            {                                
                                mInfoStateButtons[(int)InfoState.Opportunities].TooltipText = mOpportunitySimTooltipText;
                            }

                            mInfoStateButtons[(int)InfoState.Career].Enabled = mHudModel.RobotCareerEnabled;
                            // Career gets the plain career tooltip whether or not the robot's
                            // career is enabled.
                            mInfoStateButtons[(int)InfoState.Career].TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:Career", new object[0]);
                            if (!mInfoStateButtons[(int)InfoState.Career].Enabled)
				            {
					            if ( HudController.Instance.IsInfoStateActive(InfoState.Career) )
					            {
						            mInfoStateButtons[(int)InfoState.Career].Selected = false;
						            HudController.SetInfoState(InfoState.Simology);
					            }
				            }

                            mInfoStateButtons[(int)InfoState.Skills].Enabled = mHudModel.RobotSkillsEnabled;
                            if (!mInfoStateButtons[(int)InfoState.Skills].Enabled)
				            {
					            if ( HudController.Instance.IsInfoStateActive(InfoState.Skills) )
					            {
						            mInfoStateButtons[(int)InfoState.Skills].Selected = false;
						            HudController.SetInfoState(InfoState.Simology);
					            }
				            }

				            if (mInfoStateButtons[(int)InfoState.Skills].Enabled)
				            {
					            mInfoStateButtons[(int)InfoState.Skills].TooltipText = mSkillsTooltipText;
				            }
				            else
				            {
					            mInfoStateButtons[(int)InfoState.Skills].TooltipText = mSkillsRobotLockedTooltipText;
                            }
                        }
                        else
                        {
                            // Ordinary sims get every tab enabled and every default tooltip back,
                            // which undoes the pet and robot branches.
                            mInfoStateButtons[(int)InfoState.Opportunities].Enabled = true;
                            mInfoStateButtons[(int)InfoState.Opportunities].TooltipText = mOpportunitySimTooltipText;

                            mInfoStateButtons[(int)InfoState.Career].Enabled = true;
                            mInfoStateButtons[(int)InfoState.Career].TooltipText = GetCareerTooltipString();
                        
				            mInfoStateButtons[(int)InfoState.Simology].TooltipText = mSimologyTooltipText;
				        
                            mInfoStateButtons[(int)InfoState.Skills].Enabled = true;
                            mInfoStateButtons[(int)InfoState.Skills].TooltipText = mSkillsTooltipText;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Detaches the four handlers that Init attached and clears Instance before the base window
        /// is disposed. Each removal uses a new delegate, and C# delegate equality matches it to
        /// the one that was added because the target and method are the same.
        /// </summary>
        public override void Dispose()
        {
            HudController.Instance.InfoStateChange -= new HudController.InfoStateChangeHandler(OnInfoStateChange);
            HudController.InfoStateFlash -= new HudController.InfoStateFlashHandler(OnInfoStateFlash);
            mHudModel.SimAgeChanged -= new SimChangedCallback(OnSimAgeChanged);
            mHudModel.SimChanged -= new SimChangedCallback(OnSimChanged);
            Navigation.sInstance = null;

            base.Dispose();
        }
        /// <summary>
        /// Returns the vacation caption when on vacation. Otherwise it returns the career tooltip
        /// only in the future world when that world has no valid career, and an empty string in
        /// every other case. For example, at home and not on vacation, IsFutureWorld is false, so
        /// the result is empty whatever IsValidFutureWorldCareer returns.
        /// </summary>
        public string GetCareerTooltipString()
        {
            if (GameUtils.IsOnVacation() || !mHudModel.IsValidFutureWorldCareer())
            {
                if (GameUtils.IsOnVacation())
                {
                    return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Hud/Navigation:OnVacationNoWork", new object[0]);
                }
                else if (GameUtils.IsFutureWorld())
                {
                    return Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/Navigation:Career", new object[0]);
                }
            }
            return string.Empty;
        }
        
        /// <summary>
        /// Converts the clicked button's ID back to a state through its offset from InfoStateFirst,
        /// and ignores IDs outside the tab range. For example, clicking 0x1BA48C05 requests index
        /// 4, the Relationships slot.
        /// </summary>
        void OnNavButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            uint id = sender.ID;
            if ((uint)ControlIDs.InfoStateFirst <= id && id <= (uint)ControlIDs.InfoStateLast)
            {
                uint index = id - (uint)ControlIDs.InfoStateFirst;
                HudController.Instance.InternalSetInfoState((InfoState)index);
            }
        }

        /// <summary>
        /// For a real state, selects only the button whose ID offset equals the state, turns off
        /// that button's glow and shows the background. None deselects all buttons and hides the
        /// background. Both loops dereference every array entry, so all eight buttons must exist.
        /// </summary>
        void OnInfoStateChange(InfoState state)
        {
            if (state != InfoState.None)
            {
                foreach (Button button in mInfoStateButtons)
                {
                    uint index = button.ID - (uint)ControlIDs.InfoStateFirst;
                    if (index == (uint)state)
                    {
                        button.Selected = true;
                        TurnOffButtonEffect(button);
                        continue;
                    }

                    button.Selected = false;
                }
			    mBackgroundWin.Visible = true;
            }
            else
            {
                foreach (Button button in mInfoStateButtons)
                {
                    button.Selected = false;
                }
                mBackgroundWin.Visible = false;
            }
        }

        /// <summary>
        /// Opening does nothing when there is no current sim. Opening restores the state saved at
        /// the last close, or Simology the first time. Closing saves the current state into
        /// mOldInfoState before switching to None, so reopening returns to the same tab.
        /// </summary>
        internal void ToggleVisible()
        {
            if (!mBackgroundWin.Visible)
            {
                if (mHudModel.GetCurrentSimInfo() == null)
                {
                    return;
                }
                Audio.StartSound("ui_hud_panel_open");
                if (mOldInfoState == InfoState.None)
                {
                    HudController.SetInfoState(InfoState.Simology);
                }
                else
                {
				    mBackgroundWin.Visible = true;
                    HudController.SetInfoState(mOldInfoState);
                }
            }
            else
            {
                Audio.StartSound("ui_hud_panel_close");

                mOldInfoState = HudController.InfoState;

                HudController.SetInfoState(InfoState.None);
				
				mBackgroundWin.Visible = false;
            }
        }

        void OnInfoStateFlash(InfoState state, Color color)
        {
        }

        /// <summary>
        /// Takes the state boxed as an object. It acts only when the button's Tag holds a
        /// OneShotFunctionWithParams; it then clears the Tag and triggers the button's first
        /// effect, provided that effect is a GlowModulateEffect.
        /// </summary>
        void EndInfoStateFlash(object infoState)
        {
            if (infoState is InfoState)
            {
                InfoState state = (InfoState)infoState;
                if (state != InfoState.None)
                {
                    Button button = mInfoStateButtons[(int)state];
                    if (button != null)
                    {
                        OneShotFunctionWithParams func = button.Tag as OneShotFunctionWithParams;
                        if (func != null)
                        {
                            button.Tag = null;
                            GlowModulateEffect effect = button.EffectList[0] as GlowModulateEffect;
                            if (effect != null)
                            {
                                effect.TriggerEffect(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works only when the button's Tag holds a GlowModulateEffect. It then triggers the effect
        /// at EffectList[0] rather than the one in Tag, and clears the Tag so a later call does
        /// nothing.
        /// </summary>
        private void TurnOffButtonEffect(Button button)
        {
            if (button != null)
            {
				GlowModulateEffect effect = button.Tag as GlowModulateEffect;
                if(effect != null)
				{
					GlowModulateEffect newEffect = button.EffectList[0] as GlowModulateEffect;
					if (newEffect != null)
					{
						newEffect.TriggerEffect(true);
					}

					button.Tag = null;
				}
            }
        }
	}
}
