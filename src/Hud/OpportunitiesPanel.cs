/*
 * Drives the HUD opportunities panel, which has three icon slots per tab. The slots are filled
 * from the opportunity tracker model, where the global index is tab × 3 + slot. Empty slots show
 * placeholder art and localized hint text. Clicking a tab changes mTabPage and repopulates the
 * slots. Clicking a slot fills the name, progress and description texts and resizes the scrolled
 * area to fit them. Pending opportunities keep their icon hidden until a zoop finishes. An
 * increase in ancient coins plays a coin zoop and then a glow. The model subscriptions follow the
 * panel's visibility.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.Hud
{
	/// <summary>
	/// The static sInstance is set in Init and cleared in Dispose or Unload, so Instance is null
	/// whenever no panel is initialized.
	/// </summary>
	internal class OpportunitiesPanel : Panel, ITooltippable
	{
		#region Load/Unload
		
		internal static void Load()
		{
			// Load only attaches the layout to the NewHUD category; sLayout is kept so that Unload
			// can shut the layout down and dispose it later.
			ResourceKey key = ResourceKey.CreateUILayoutKey("HUDOpportunitiesPanel", 0);
			sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.NewHUD);
		}
		
		internal static void Unload()
		{
			if (sLayout != null)
			{
				// Shutdown runs before Dispose, and the field is then nulled so that a second
				// Unload skips this block.
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
			
			if (sInstance != null)
			{
				//check if ep needed
				if(GameUtils.IsInstalled(ProductVersion.EP1))
				{
					// The trigger hook is only added in Init when EP1 is installed, so it is only
					// removed under that same check.
					sInstance.RemoveTriggerHook(sInstance.mTriggerHandle);
				}
			}
			
			sInstance = null;
		}
		
		#endregion
		internal static OpportunitiesPanel Instance
		{
			get
			{
				return sInstance;
			}
		}
		#region Private Members
		
		/// <summary>
		/// Slot button IDs run consecutively from OpportunityIconBtnStart, and tab button IDs run
		/// consecutively from OpportunityTabButtonRegular. Handlers subtract the start ID from a
		/// sender's ID to recover the slot index or tab page.
		/// </summary>
		private enum ControlIDs
		{
			OpportunityIconWinStart = 0x06EF61A0,
			OpportunityIconWinCount = 0x06EF61A3,
			
			OpportunityTextName = 0x06EF61B0,
			OpportunityProgressTitle = 0x06EF61B1,
			OpportunityProgressDescription = 0x06EF61B3,
			
			OpportunityScrollWin = 0x06EF61B2,
			OpportunityScrollingWin = 0x06EF61B4,
			OpportunityRightSideWin = 0x06EF61B5,
			OpportunityIconBtnStart = 0x06EF61C0,
			OpportunityIconBtnCount = 0x06EF61C3,
			OpportunityTabWindow = 0x06EF61D0,
			OpportunityTabButtonRegular = 0x06EF61D1,
			OpportunityTabButtonVacation = 0x06EF61D2,
			OpportunityTabButtonUniversity = 0x06EF61D3,
			OpportunityTabButtonAdventureJournal = 0x06EF61D4,
			OpportunityAdventureJournalGlowWin = 0x06EF61D5,
		}

		/// <summary>
		/// The ordinals match the global opportunity index tab × kMaxOpportunities + slot. For
		/// example, tab 2, slot 1 gives 7, which is kDayJob. They index the placeholder icons and
		/// choose the empty-slot text.
		/// </summary>
		public enum OppType
		{
			kCareer,
			kSkill,
			kSpecial,
			kAdventureChina,
			kAdventureEgypt,
			kAdventureFrance,
			kSocialGroup,
			kDayJob,
			kDare,
		};
		private const int kMaxOpportunities = 3;
		private const float kProgressTitleGap = 1.0f;
		private const float kTabWindowOffset = 30.0f;
		public const int kTotalOpportunities = 9;
		private static Layout sLayout;
		private static OpportunitiesPanel sInstance;
		private IOpportunityTrackerModel mOppsModel;
		private Text mProgressTitle;
		private Text mProgressDescription;
		private Text mNameText;
		private ScrollWindow mScrollWindow;
		private Window mScrollingWindow;
		private Sims3.SimIFace.Rect mOriginalProgressTitleArea;
		private Window mOpportunityRightSideWin;
		private Window mOpportunityTabWindow;
		private Window mOpportunityAdventureJournalGlowWin;
		/// <summary>
		/// Multiplied by kMaxOpportunities, this value offsets a slot into the model's global
		/// index.
		/// </summary>
		private int mTabPage;	//0=regular, 1=vacation, 2=university
		/// <summary>
		/// While this is true, further coin increases start no new zoop. It is cleared when the
		/// glow finishes, or at once if the panel is hidden when the zoop ends.
		/// </summary>
		private bool mbAncientCointCountZoopInProgress = false;
		private IHudModel mHudModel;
		protected uint mTriggerHandle;

		/// <summary>
		/// This holds the opportunity received but not yet revealed. A guid of 0 means nothing is
		/// pending.
		/// </summary>
		private OpportunityID mPendingOppID = new OpportunityID();
		
		private Button[] mOpportunityBtns = new Button[kMaxOpportunities];
		private UIImage[] mPlaceholderOppIcons = new UIImage[kTotalOpportunities];
		
		/// <summary>
		/// The value starts outside the 0..2 slot range, so the first FillOpportunintyData call
		/// counts as a selection change and resets the scroll position.
		/// </summary>
		private int mOpportunityIndex = kTotalOpportunities - 1;
		/// <summary>
		/// The value is -1 until some filled opportunity has been shown.
		/// </summary>
		private int mLastValidShownOpp = -1;
		#endregion
		#region Constructor/Destructor
		public OpportunitiesPanel(uint winHandle)
			: base(winHandle)
		{
			mHudModel = (HudController.Instance.Model as IHudModel);
		}

		public override void Init()
		{
			// sInstance is set before base.Init runs.
			sInstance = this;
			base.Init();

			for (int i = 0; i < kMaxOpportunities; ++i)
			{
				// The buttons are looked up by consecutive IDs, which OnOpportunityMouseDown and
				// ConfirmOpportunityCancel later reverse by subtraction.
				mOpportunityBtns[i] = GetChildByID((uint)ControlIDs.OpportunityIconBtnStart + (uint)i, true) as Button;
				mOpportunityBtns[i].MouseDown += new UIEventHandler<UIMouseEventArgs>(OnOpportunityMouseDown);
			}
			
			mNameText = GetChildByID((uint)ControlIDs.OpportunityTextName, true) as Text;
			mProgressTitle = GetChildByID((uint)ControlIDs.OpportunityProgressTitle, true) as Text;
			// The progress title's layout area is saved here, because FillOpportunintyData
			// restores it before each AutoSize and the title would otherwise keep its last
			// auto-sized size.
			mOriginalProgressTitleArea = mProgressTitle.Area;
			mProgressDescription = GetChildByID((uint)ControlIDs.OpportunityProgressDescription, true) as Text;
			
			mScrollWindow = GetChildByID((uint)ControlIDs.OpportunityScrollWin, true) as ScrollWindow;
			// The arrow delta of 20 is also the step used for each mouse-wheel notch in
			// OnScrollingWindowMouseWheel.
			mScrollWindow.VerticalScrollBar.Value = 10;
			mScrollWindow.VerticalScrollBar.ArrowDelta = 20;
			mScrollingWindow = (GetChildByID((uint)ControlIDs.OpportunityScrollingWin, true) as Window);
			mScrollingWindow.MouseWheel += new UIEventHandler<UIMouseEventArgs>(OnScrollingWindowMouseWheel);

			mOpportunityRightSideWin = GetChildByID((uint)ControlIDs.OpportunityRightSideWin, true) as Window;
			mOpportunityTabWindow = GetChildByID((uint)ControlIDs.OpportunityTabWindow, true) as Window;
			mOpportunityAdventureJournalGlowWin = GetChildByID((uint)ControlIDs.OpportunityAdventureJournalGlowWin, true) as Window;

			mPlaceholderOppIcons[(int)OppType.kCareer] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic_career", 0));
			mPlaceholderOppIcons[(int)OppType.kSkill] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic_skill", 0));
			mPlaceholderOppIcons[(int)OppType.kSpecial] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic", 0));
			
			// Regular opportunities.
			mOppsModel = Responder.Instance.OpportunityTrackerModel;
			OpportunityTask.OpportunityReceived += new OpportunityTask.PendingOpportunityNotification(OnPendingOpportunityReceived);
			OpportunityTask.OpportunityRemoved += new OpportunityTask.PendingOpportunityNotification(OnPendingOpportunityRemoved);


			// These two flags decide which tab buttons, placeholder icons, handlers and trigger
			// hook get set up.
			bool vacationInstalled = GameUtils.IsInstalled(ProductVersion.EP1);
			bool universityInstalled = GameUtils.IsInstalled(ProductVersion.EP9);

			// Adventure and university tabs.
			if (vacationInstalled || universityInstalled)
			{
				mOpportunityTabWindow.Visible = true;

				// Once we extend with a tab, make the right-side window smaller
				// and the scroll window wider.
				Sims3.SimIFace.Rect rc = mOpportunityRightSideWin.Area;
				// Both areas lose kTabWindowOffset (30) of width. The right-side window loses it
				// from its left edge, and the scroll window loses it from its right edge.
				rc.TopLeft = new Sims3.SimIFace.Vector2(rc.TopLeft.x + kTabWindowOffset, rc.TopLeft.y);
				mOpportunityRightSideWin.Area = rc;

				rc = mScrollWindow.Area;
				rc.BottomRight = new Sims3.SimIFace.Vector2(rc.BottomRight.x - kTabWindowOffset, rc.BottomRight.y);
				mScrollWindow.Area = rc;

				// Regular tab button is always visible.
				Button regular = GetChildByID((uint)ControlIDs.OpportunityTabButtonRegular, true) as Button;
				regular.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTabButtonClick);
				regular.Visible = true;

				// Vacation tab and adventure journal buttons are only visible if the correct EP is installed.
				Button vacation = GetChildByID((uint)ControlIDs.OpportunityTabButtonVacation, true) as Button;
				vacation.Visible = vacationInstalled;
				Button adventureJournalBtn = GetChildByID((uint)ControlIDs.OpportunityTabButtonAdventureJournal, true) as Button;
				adventureJournalBtn.Visible = vacationInstalled;

				if (vacationInstalled)
				{
					vacation.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTabButtonClick);
					adventureJournalBtn.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTabButtonAdventureJournalClick);

					mPlaceholderOppIcons[(int)OppType.kAdventureChina] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic_china", 0));
					mPlaceholderOppIcons[(int)OppType.kAdventureEgypt] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic_egypt", 0));
					mPlaceholderOppIcons[(int)OppType.kAdventureFrance] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic_france", 0));

					// Adventure opps for Vacation worlds should be automatically selected.
					if (GameUtils.IsOnVacation())
					{
						// mTabPage 1 maps slots 0..2 to kAdventureChina, kAdventureEgypt and
						// kAdventureFrance. The slot that matches the current world is therefore
						// preselected.
						vacation.Selected = true;
						mTabPage = 1;

						WorldName worldName = GameUtils.GetCurrentWorld();
						mOpportunityBtns[0].Selected = (worldName == (WorldName)EPWorlds.kWorldChina);
						mOpportunityBtns[1].Selected = (worldName == (WorldName)EPWorlds.kWorldEgypt);
						mOpportunityBtns[2].Selected = (worldName == (WorldName)EPWorlds.kWorldFrance);
					}

					// This handler is only added when EP1 is installed, and Dispose only removes
					// it under the same check.
					mHudModel.HouseholdAncientCoinCountChanged += OnHouseholdAncientCoinCountChanged;
				}

				// University tab button is only visible if University EP is installed.
				Button university = GetChildByID((uint)ControlIDs.OpportunityTabButtonUniversity, true) as Button;
				university.Visible = universityInstalled;
				if (universityInstalled)
				{
					university.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTabButtonClick);

					// Move university tab button (only) if Vacation tab isn't visible.
					if (!vacationInstalled)
					{
						// The university button takes over the vacation button's position, so no
						// empty gap is left in the tab strip.
						university.Area = vacation.Area;
					}

					mPlaceholderOppIcons[(int)OppType.kSocialGroup] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic_university1", 0));
					mPlaceholderOppIcons[(int)OppType.kDayJob] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic_university2", 0));
					mPlaceholderOppIcons[(int)OppType.kDare] = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("opp_generic_university3", 0));

					// University opps for University worlds should be automatically selected.
					if (GameUtils.IsUniversityWorld())
					{
						university.Selected = true;
						mTabPage = 2;

						mOpportunityBtns[0].Selected = true;
						mOpportunityBtns[1].Selected = false;
						mOpportunityBtns[2].Selected = false;
					}
				}
			}

			if (Visible)
            {
				// The model and sim-changed handlers are only attached while the panel is visible.
				// OnVisibilityChange attaches and detaches them later.
				mOppsModel.OpportunitiesChanged += new OpportunitiesChangedCallback(RepopulateOpportunities);
				mHudModel.SimChanged += OnSimChanged;
                RepopulateOpportunities();
            }

			if (vacationInstalled)
			{
				// The returned handle is stored so that Unload can remove the hook.
				mTriggerHandle = AddTriggerHook("AdventurelJournal", TriggerActivationMode.kPermanent, 1);
				TriggerDown += new UIEventHandler<UITriggerEventArgs>(OnTriggerDown);
			}

			// This is always attached, even when the panel starts hidden, so that later showing it
			// subscribes to the model and repopulates.
			VisibilityChange += OnVisibilityChange;
		}

		public override void Dispose()
		{
			mHudModel.SimChanged -= OnSimChanged;

			if (GameUtils.IsInstalled(ProductVersion.EP1))
			{
				mHudModel.HouseholdAncientCoinCountChanged -= OnHouseholdAncientCoinCountChanged;
			}

			OpportunityTask.OpportunityReceived -= new OpportunityTask.PendingOpportunityNotification(OnPendingOpportunityReceived);
			OpportunityTask.OpportunityRemoved -= new OpportunityTask.PendingOpportunityNotification(OnPendingOpportunityRemoved);
			// The null check covers Dispose running after mOppsModel was already cleared.
			if (mOppsModel != null)
			{
				mOppsModel.OpportunitiesChanged -= new OpportunitiesChangedCallback(RepopulateOpportunities);
			}
			
			mOppsModel = null;
			mHudModel = null;
			sInstance = null;

			base.Dispose();
		}
		#endregion

		#region Tooltippable
		/// <summary>
		/// The opportunity's guid becomes the tooltip identity for windows tagged with
		/// OpportunityData. Every other window returns 0.
		/// </summary>
		public override ulong ShouldShowTooltip(Sims3.SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow)
		{
			if (mousedOverWindow.Tag != null && mousedOverWindow.Tag is OpportunityData) 
				return ((OpportunityData)mousedOverWindow.Tag).mGuid;

			return 0;
		}

		public override Tooltip CreateTooltip(Sims3.SimIFace.Vector2 mousePosition, WindowBase mousedOverWindow, ref Sims3.SimIFace.Vector2 tooltipPosition)
		{

			if (mousedOverWindow.Tag != null && mousedOverWindow.Tag is OpportunityData) 
			{
				OpportunityData oppData = (OpportunityData)mousedOverWindow.Tag;

				String title = oppData.mName;
				String tooltip = oppData.mHint;

				Tooltip result = new OpportunityTooltip(title, tooltip);
				// position the tooltip under the opp icon.
				tooltipPosition = mOpportunityBtns[0].Parent.WindowToScreen(mOpportunityBtns[0].Position);
				tooltipPosition.y -= result.TooltipWindow.Area.Height + 30.0f;
				return result;
			}
			return null;
		}
		#endregion

		#region Zoop/effects
		/// <summary>
		/// A zoop is only played outside InfoState.None, when no zoop is running, and when the
		/// count rises. For example, 3 to 5 plays one; 5 to 3 does not.
		/// </summary>
		private void OnHouseholdAncientCoinCountChanged(int oldValue, int newValue)
		{
			// Cancel zoops if leaving CAS and if new coin count is less than old.
			if ((HudController.InfoState != InfoState.None) && !mbAncientCointCountZoopInProgress && (newValue > oldValue))
			{
				mbAncientCointCountZoopInProgress = true;

				// Get Adventure Journal tab button position, if visible.
				Sims3.SimIFace.Vector2 ajPos = Navigation.Instance.GetGlobalPositionForInfoStateTab(InfoState.Opportunities);
				// The zoop ends 10 to the right of the Opportunities tab position and starts 50
				// above that point.
				ajPos.x += 10.0f;

				// Get coin starting point: from above the Adventure Journal tab.
				Sims3.SimIFace.Vector2 startingPos = new Sims3.SimIFace.Vector2(ajPos.x, ajPos.y - 50.0f);

				UIImage ancientCoinImage = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("aj_i_coins", 0));

				// OnAncientCoinCountZoopFinished runs when the zoop ends and continues the chain
				// to the glow or clears the flag.
				IconZoop.Zoop(null, ancientCoinImage, startingPos, ajPos, false, null, new FunctionWithParam(OnAncientCoinCountZoopFinished), true);
			}
		}

		private void OnAncientCoinCountZoopFinished(object obj)
		{
			// When visible, the flag stays set until OnGlowEffectFinished hides the glow window.
			// When hidden, no glow plays, so the flag is cleared here.
			if (Visible)
			{
				mOpportunityAdventureJournalGlowWin.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnGlowEffectFinished);
				mOpportunityAdventureJournalGlowWin.Visible = true;
			}
			else
			{
				mbAncientCointCountZoopInProgress = false;
			}
		}

		private void OnGlowEffectFinished(WindowBase sender, UIHandledEventArgs eventArgs)
		{
			// The handler is removed first, so that the next zoop's subscription does not stack
			// onto this one.
			mOpportunityAdventureJournalGlowWin.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnGlowEffectFinished);
			mOpportunityAdventureJournalGlowWin.Visible = false;
			mbAncientCointCountZoopInProgress = false;
		}
		#endregion

		#region Event/Handlers
		/// <summary>
		/// Handle layer toggle for adventure journal.
		/// </summary>
		protected void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			// If we're using caw, casp or buildbuy then do not continue
			if (Responder.Instance.HudModel.IsCasState() || Responder.Instance.HudModel.IsBuildBuyMode())
			{
				return;
			}


			// If there's no active sim or activesim is under_toddler
			if ( (mHudModel.GetSimDescription() == null) || mHudModel.GetSimDescription().ToddlerOrBelow)
			{
				return;
			}

			WindowBase top = UIManager.GetUITopWindow();
			if (top != null)
			{
				// The journal only opens when this child of the top UI window is visible.
				WindowBase win = top.GetChildByID(0x0372D50D, true);
				if (win.Visible)
				{
					// The dialog is opened from a one-shot task added to the simulator, not
					// directly inside the trigger handler.
					Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(ShowAdventureJournal));
				}
			}
		}

		private void OnTabButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// For example, Regular gives page 0, Vacation gives 1 and University gives 2. The
			// adventure journal button has its own handler, so it never reaches here. Passing true
			// lets RepopulateOpportunities move the selection to a filled slot.
			mTabPage = (int)sender.ID - (int)ControlIDs.OpportunityTabButtonRegular;
			RepopulateOpportunities(true);
		}

		private void OnTabButtonAdventureJournalClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionTask(ShowAdventureJournal));
		}

		private void ShowAdventureJournal()
		{
			AdventureJournalDialog.Show();
		}

        private void OnScrollingWindowMouseWheel(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (mScrollWindow.VerticalScrollBar.Visible)
            {
				// Integer division gives whole notches. A delta of 120 gives -1 (scroll up), and
				// -240 gives 2. A delta under 100, such as 50, truncates to 0.
				int dir = -eventArgs.MouseWheelDelta / 100;
				// TouchPad scrolling
				if (dir == 0)
				{
					// Small touchpad deltas still move one step in the delta's direction.
					dir = (eventArgs.MouseWheelDelta < 0) ? 1 : -1;
				}

                // No step is taken when the bar is already at the end in the requested direction.
                if ((dir < 0 && !mScrollWindow.VerticalScrollBar.AtTop()) || (dir > 0 && !mScrollWindow.VerticalScrollBar.AtBottom()))
                {
                    // The step is clamped so that Value + delta stays within MinValue and
                    // UpperBoundValue - VisibleRange. For example, with Value 90, an upper limit
                    // of 100 and a step of 20, the delta becomes 10.
                    int newValueDelta = dir * mScrollWindow.VerticalScrollBar.ArrowDelta;

                    // clamp
                    newValueDelta = (mScrollWindow.VerticalScrollBar.Value + newValueDelta) < mScrollWindow.VerticalScrollBar.MinValue
                        ? mScrollWindow.VerticalScrollBar.MinValue - mScrollWindow.VerticalScrollBar.Value : newValueDelta;

                    newValueDelta = (mScrollWindow.VerticalScrollBar.Value + newValueDelta) > (mScrollWindow.VerticalScrollBar.UpperBoundValue - mScrollWindow.VerticalScrollBar.VisibleRange)
                        ? mScrollWindow.VerticalScrollBar.UpperBoundValue - mScrollWindow.VerticalScrollBar.VisibleRange - mScrollWindow.VerticalScrollBar.Value : newValueDelta;

                    // The content window is moved opposite to the scroll delta, and Update then
                    // refreshes the scroll window.
                    mScrollingWindow.Position = new Sims3.SimIFace.Vector2(mScrollingWindow.Position.x, mScrollingWindow.Position.y - newValueDelta);
                    mScrollWindow.Update();
                }
            }
        }

		private void OnVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs eventArgs)
		{
			// Both handlers are removed first on every change. Repeated visible events therefore
			// leave exactly one subscription from this path.
			mOppsModel.OpportunitiesChanged -= new OpportunitiesChangedCallback(RepopulateOpportunities);
			mHudModel.SimChanged -= OnSimChanged;

			if (eventArgs.Visible)
			{
				mOppsModel.OpportunitiesChanged += new OpportunitiesChangedCallback(RepopulateOpportunities);
				mHudModel.SimChanged += OnSimChanged;
				RepopulateOpportunities(true);
			}
		}

		private void OnSimChanged(ObjectGuid objectGuid)
		{
			RepopulateOpportunities();
        }
		
		/// <summary>
		/// The zoop tag must be an OpportunityID. When a nonzero guid matches the pending ID, the
		/// matching slot's icon is revealed, the slot is filled and selected, and the pending guid
		/// is cleared.
		/// </summary>
		public void OnZoopFinished(object zoopTag)
		{
			if (zoopTag is OpportunityID)
			{
				OpportunityID newId = (OpportunityID)zoopTag;

				if (newId.mGuid != 0 && mPendingOppID == newId)
				{
					int i = 0;

					foreach (Button oppBtn in mOpportunityBtns)
					{
						if (oppBtn.Tag != null)
						{
							OpportunityData data = (OpportunityData)oppBtn.Tag;

							if (newId.mGuid == data.mGuid)
							{
								Window win = (oppBtn.GetChildByID((uint)OpacityID.OpportunityIcon, false) as Window);

								if (win.Visible == false)
								{
									win.Visible = true;
								}

								FillOpportunintyData(i, oppBtn);
								oppBtn.Selected = true;
								break;
							}
						}
						++i;
					}

					mPendingOppID.mGuid = 0;
				}
				else if (newId.mGuid != 0 && mPendingOppID.mGuid == 0)
				{
					// With nothing pending, a nonzero guid still reveals, fills and selects its
					// slot, but no pending state is changed.
					int i = 0;

					foreach (Button oppBtn in mOpportunityBtns)
					{
						if (oppBtn.Tag != null)
						{
							OpportunityData data = (OpportunityData)oppBtn.Tag;

							if (newId.mGuid == data.mGuid)
							{
								Window win = (oppBtn.GetChildByID((uint)OpacityID.OpportunityIcon, false) as Window);

								if (win.Visible == false)
								{
									win.Visible = true;
								}

								FillOpportunintyData(i, oppBtn);
								oppBtn.Selected = true;
								break;
							}
						}
						++i;
					}
				}
			}
		}
		
		/// <summary>
		/// Callback when there's a incoming pending opportunity.
		/// </summary>
		/// <param name="oppTask">The opportunity details</param>
		/// <param name="accept">False if the Opportunity has been canceled before moved to regular slots.</param>
		internal void OnPendingOpportunityReceived(OpportunityTask oppTask, bool accept)
		{
			// RepopulateOpportunities hides the icon of the slot whose guid equals this pending
			// guid until OnZoopFinished reveals it.
			mPendingOppID = oppTask.OpportunityID;
		}

		/// <summary>
		/// Callback when the pending opportunity is removed.
		/// </summary>
		/// <param name="task">The task of the pending opportunity.</param>
		/// <param name="accept">True if accepted to the regular slot.</param>
		internal void OnPendingOpportunityRemoved(OpportunityTask task, bool accept)
		{
			// An accepted removal keeps the pending guid so that OnZoopFinished can still match
			// it. A rejected one clears it, and the icon shows on the next repopulate.
			if (!accept)
			{
				mPendingOppID.mGuid = 0;
			}
		}

		private void OnOpportunityMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Right click to cancel.
			if (sender.Tag != null && eventArgs.MouseKey == MouseKeys.kMouseRight)
			{
				// Adventure opportunities need confirmation in a deferred dialog and return early.
				// Other opportunities are cancelled at once and then fall through to refresh the
				// slot text below.
				eventArgs.Handled = true;
				OpportunityData oppData = ((OpportunityData)sender.Tag);

				if (oppData.mIsAdventure)
				{
					// The button ID and guid are packed into a Tuple because the one-shot task
					// passes a single object parameter.
					Sims3.SimIFace.Simulator.AddObject(new OneShotFunctionWithParams(ConfirmOpportunityCancel,
						new Tuple(sender.ID, oppData.mGuid)));
					return;
				}
				else
				{
					mOppsModel.CancelOpportunity(oppData.mGuid, true);
            }
			}

			if (eventArgs.MouseKey == MouseKeys.kMouseLeft || eventArgs.MouseKey == MouseKeys.kMouseRight)
			{
				// For example, the third button's ID minus OpportunityIconBtnStart gives slot 2.
				int i = (int)sender.ID - (int)ControlIDs.OpportunityIconBtnStart;
				WindowBase oppWin = mOpportunityBtns[i];

				if (oppWin != null)
				{
					FillOpportunintyData(i, oppWin);
				}
			}
		}

		private void ConfirmOpportunityCancel(object param)
		{
			// The cancel and the slot refresh only happen when the player accepts the dialog.
			if (AcceptCancelDialog.Show(Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP01/Opportunities:CancelOpportunityWarning")))
			{
				Tuple param2 = param as Tuple;
				uint id = (uint)param2.Param1;
				mOppsModel.CancelOpportunity((ulong)param2.Param2, true);

				// The button ID from the tuple is turned back into a slot index in the same way as
				// in OnOpportunityMouseDown.
				int i = (int)id - (int)ControlIDs.OpportunityIconBtnStart;
				WindowBase oppWin = mOpportunityBtns[i];

				if (oppWin != null)
				{
					FillOpportunintyData(i, oppWin);
				}
            }
        }
		#endregion
		
		#region Repopulation

		/// <summary>
		/// Callback to handle repopulation of the opportunity model.
		/// </summary>
		private void RepopulateOpportunities()
		{
			// This overload serves the model and sim-change callbacks, which keep the current
			// selection.
			RepopulateOpportunities(false);
		}

		/// <summary>
		/// Repopulates the opportunity window.
		/// </summary>
		/// <param name="tabWasClicked">If true override previous selection and always select first opp in tab.</param>
		private void RepopulateOpportunities(bool tabWasClicked)
		{
			// firstOppIndex and firstOppBtn record the first filled slot in the tab. foundSelected
			// records whether the selected button holds data.
			int firstOppIndex = -1;
			Button firstOppBtn = null;
			bool foundSelected = false;

			for (int i = 0; i < kMaxOpportunities; ++i)
			{
				// For example, tab 1, slot 2 gives 5, which is kAdventureFrance. The same index
				// selects the placeholder icon when the slot is empty.
				int oppIndex = (kMaxOpportunities * mTabPage) + i;
				Button currentOppBtn = mOpportunityBtns[i];

				if (currentOppBtn != null)
				{
					OpportunityData oppData = new OpportunityData();

					if (mOppsModel.GetOpportunity(oppIndex, ref oppData))
					{
						currentOppBtn.Tag = oppData;
						Window w = currentOppBtn.GetChildByID((uint)OpacityID.OpportunityIcon, false) as Window;
						// The icon stays hidden while this opportunity is the pending one awaiting
						// its zoop.
						w.Visible = !(oppData.mGuid == mPendingOppID.mGuid);

						// Populate the icons and text
						ThumbnailKey tk = oppData.mThumbnail;
						UIImage image;

						// When the description key's InstanceId is 0, the image comes from the
						// thumbnail system. Otherwise the image is loaded straight from that key.
						if (tk.mDescKey.InstanceId == 0)
						{
							image = UIManager.GetThumbnailImage(tk);
						}
						else
						{
							image = UIManager.LoadUIImage(tk.mDescKey);
						}

						(w.Drawable as ImageDrawable).Image = image;
						w.Invalidate();

						// Remember index and button for first non-empty opp in tab.
						if (firstOppIndex == -1)
						{
							firstOppIndex = i;
							firstOppBtn = currentOppBtn;
						}
					}
					else
					{
						// A null Tag marks the slot as empty for tooltips, right-click and
						// FillOpportunintyData.
						currentOppBtn.Tag = null;
						Window w = currentOppBtn.GetChildByID((uint)OpacityID.OpportunityIcon, false) as Window;
						(w.Drawable as ImageDrawable).Image = mPlaceholderOppIcons[oppIndex];
						w.Invalidate();

						w.Visible = true;
					}

					// Fill out the relevant text.
					if (currentOppBtn.Selected)
					{
						// If several buttons were selected, the last one checked decides this
						// flag.
						foundSelected = (currentOppBtn.Tag != null);
						FillOpportunintyData(i, currentOppBtn);
					}
				}
			}

			// If tab button was pressed and selected opp index is empty, automatically select first non-empty in new tab.
			if (tabWasClicked && !foundSelected && (firstOppBtn != null))
			{
				// For example, if slot 0 is selected on a new tab where only slot 2 holds data,
				// slot 2 becomes the single selection.
				foreach (Button oppBtn in mOpportunityBtns)
				{
					oppBtn.Selected = false;
				}

				firstOppBtn.Selected = true;
				FillOpportunintyData(firstOppIndex, firstOppBtn);
			}
		}

		/// <summary>
		/// Track the current opportunity index in Adventure Journal to preserve selected opp
		/// when changing between it and normal HUD layer, and also when changing between tabs.
		/// </summary>
		public int LastValidShownOpp
		{
			get
			{
				return mLastValidShownOpp;
			}
			set
			{
				// The quest tracker is only refreshed when the value actually changes.
				if (mLastValidShownOpp != value)
				{
					SimDisplay.Instance.UpdateQuestTracker(false);
				}
				mLastValidShownOpp = value;
			}
		}

		public int CurrentOppIndex
		{
			get
			{
				// This converts the current slot back to a global index. For example, slot 1 on
				// tab 2 gives 7.
				return this.mOpportunityIndex + (mTabPage * kMaxOpportunities);
			}
		}

		#endregion
		#region Drawing
		/// <summary>
		/// This method shows the opportunity in the given slot. A tagged window gets its name, its
		/// progress lines plus deadline and its description. An empty window gets localized hint
		/// text chosen by CurrentOppIndex. It then resizes the scrolled content to end at the
		/// lowest text.
		/// </summary>
		private void FillOpportunintyData(int idx, WindowBase window)
		{
			// The scroll bar is reset to the top on every fill.
			mScrollWindow.VerticalScrollBar.Value = mScrollWindow.VerticalScrollBar.MinValue;

			// The scrolled content is only moved back to y = 0 when the selection moves to a
			// different slot and the content was scrolled upward.
			if (mOpportunityIndex != idx)
			{
				mOpportunityIndex = idx;
				if (mScrollingWindow.Position.y < 0.0f)
				{
					mScrollingWindow.Position = new Sims3.SimIFace.Vector2(mScrollingWindow.Position.x, 0.0f);
				}
			}

			// Child 1 of the name text holds the empty-slot caption, and it is only visible for
			// empty slots.
			WindowBase SelectedText = mNameText.GetChildByID(0x1, false);
			
			if (window.Tag != null)
			{
				OpportunityData data = (OpportunityData)window.Tag;
				mNameText.Caption = data.mName;
				SelectedText.Visible = false;

				// Concat all lines of the progress text
				string progressText = "";
				// Lines are joined with newlines, and a nonempty deadline is added last. For
				// example, ["A","B"] with deadline "D" gives "A\nB\nD", and no lines with "D"
				// gives "D".
				foreach (string str in data.mProgressText)
				{
					if (progressText != "")
					{
						progressText += "\n";
					}

					progressText += str;
				}

				if (data.mDeadline != "")
				{
					if (progressText != "")
					{
						progressText += "\n";
					}

					progressText += data.mDeadline;
				}

				mProgressTitle.Caption = progressText;
				mProgressDescription.Caption = data.mDescription;
				// Only filled slots update LastValidShownOpp.
				LastValidShownOpp = CurrentOppIndex;
            }
			else
			{
				mNameText.Caption = "";

				SelectedText.Visible = true;
				// Only indexes 0..8 match a case. Any other value leaves the captions unchanged.
				switch (CurrentOppIndex)
				{
					case (int)OppType.kCareer:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Opportunities:Opportunity1");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Opportunities:Opp1Desc");
						break;
					
					case (int)OppType.kSkill:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Opportunities:Opportunity2");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Opportunities:Opp2Dec");
						break;
					
					case (int)OppType.kSpecial:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Opportunities:Opportunity3");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/Opportunities:Opp3Desc");
						break;

					case (int)OppType.kAdventureChina:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP01/Opportunities:OpportunityChina");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP01/Opportunities:OppChinaDesc");
						break;

					case (int)OppType.kAdventureEgypt:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP01/Opportunities:OpportunityEgypt");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP01/Opportunities:OppEgyptDesc");
						break;
					
					case (int)OppType.kAdventureFrance:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP01/Opportunities:OpportunityFrance");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP01/Opportunities:OppFranceDesc");
						break;

					case (int)OppType.kSocialGroup:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP09/Opportunities:OpportunitySocialGroup");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP09/Opportunities:OppSocialGroupDesc");
						break;
					
					case (int)OppType.kDayJob:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP09/Opportunities:OpportunityDayJob");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP09/Opportunities:OppDayJobDesc");
						break;
					
					case (int)OppType.kDare:
						SelectedText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP09/Opportunities:OpportunityDare");
						mProgressTitle.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/EP09/Opportunities:OppDareDesc");
						break;
				}
				mProgressDescription.Caption = "";
			}

			// The title's saved area is restored before AutoSize, and the description is then
			// placed kProgressTitleGap (1) below the title's bottom.
			mProgressTitle.Area = mOriginalProgressTitleArea;
			mProgressTitle.AutoSize(true);
			mProgressDescription.AutoSize(true);
			mProgressDescription.Position = new Sims3.SimIFace.Vector2(mProgressTitle.Area.TopLeft.x, mProgressTitle.Area.BottomRight.y + kProgressTitleGap);

			// An empty description leaves the title as the lowest text.
			Text bottomText = (mProgressDescription.Caption == "") ? mProgressTitle : mProgressDescription;
			Sims3.SimIFace.Vector2 bottomTextInScreenSpace = bottomText.Parent.WindowToScreen(bottomText.Area.BottomRight);
			Sims3.SimIFace.Rect rc = mScrollingWindow.Area;
			Sims3.SimIFace.Vector2 topLeftInScreen = mScrollingWindow.Parent.WindowToScreen(rc.TopLeft);
			// The content height runs in screen space from the content's top to the bottom of the
			// lowest text. SetupScrollbars then shows a vertical bar only as needed.
			rc.Height = bottomTextInScreenSpace.y - topLeftInScreen.y;
			mScrollingWindow.Area = rc;
			mScrollWindow.Update();
			mScrollWindow.SetupScrollbars(Window.ScrollbarSettings.Never, Window.ScrollbarSettings.AsNeeded);
		}
		#endregion
	}
}
