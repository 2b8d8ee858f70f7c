/*
 * Builds and drives the HUD panel that shows six motive bars for the currently selected sim. Load
 * attaches the layout, and the panel's Init then looks up its child windows, hooks the tooltip and
 * mouse handlers, and builds one MotiveBar per motive from the model's min and max arrays.
 * Afterwards the model's SimChanged event refreshes the per-sim value ranges and the motive count.
 * SimMotivesChanged shows or hides occult-specific overlays, relabels the motives and asks each
 * active MotiveBar to redraw its fill, moodlet and arrows. With cheats on, dragging across a bar
 * captures the mouse and writes a value back to the model, and static state such as the instance,
 * ranges and image keys is shared with the nested MotiveBar.
 */
using System;
using Sims3.UI.CAS;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.Gameplay;
namespace Sims3.UI.Hud
{
	internal class MotivesPanel : Panel
	{
		/// <summary>
		/// The model is cached here so Init can subscribe to its events and the handlers can read
		/// sim data; Dispose unsubscribes and clears it.
		/// </summary>
		public MotivesPanel(uint winHandle) : base(winHandle)
		{
			mHudModel = HudController.Instance.Model;
		}

		/// <summary>
		/// Keeps the returned layout so Unload can shut it down; the static instance is not set
		/// here but later, when the panel's Init runs.
		/// </summary>
		internal static void Load()
		{
			ResourceKey motivesResourceKey = ResourceKey.CreateUILayoutKey("HUDMotives", 0x0);
			sLayout = UIManager.LoadLayoutAndAddToWindow(motivesResourceKey, UICategory.NewHUD);
		}

		/// <summary>
		/// Shuts down and disposes the layout before dropping it, and clears the instance even when
		/// no layout was loaded, so Instance returns null afterwards.
		/// </summary>
		internal static void Unload()
		{
			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
			sInstance = null;
		}

		/// <summary>
		/// Returns the panel whose Init ran most recently, or null before Init and after Dispose or
		/// Unload.
		/// </summary>
		internal static MotivesPanel Instance
		{
			get
			{
				return sInstance;
			}
		}

		public override void Init()
		{
			sInstance = this;
			mMotiveTooltipAnchorWin = GetChildByID((uint)ControlIDs.MotiveTooltipAnchorWin, true) as Window;

			ControlIDs winID;
			Window motiveTopWin;
			// The six top-level motive windows use consecutive IDs, so stepping from the start ID
			// up to the count sentinel visits each one, and the offset from the start is the
			// motive index (hunger 0 through fun 5).
			for (winID = ControlIDs.MotiveTopWinStart; winID < ControlIDs.MotiveTopWinCount; winID++)
			{
				motiveTopWin = GetChildByID((uint)winID, true) as Window;
				motiveTopWin.GetChildByID((uint)ControlIDs.MotiveMoodletBGLeft, true).CreateTooltipCallbackFunction = new Sims3.UI.WindowBase.CreateTooltipCallback(CreateMoodletTooltip);
				motiveTopWin.GetChildByID((uint)ControlIDs.MotiveMoodletBGRight, true).CreateTooltipCallbackFunction = new Sims3.UI.WindowBase.CreateTooltipCallback(CreateMoodletTooltip);

				Window motiveBarSizeReferenceWin = motiveTopWin.GetChildByID((uint)ControlIDs.MotiveBarSizeReferenceWin, true) as Window;
				motiveBarSizeReferenceWin.MouseDown += new Sims3.UI.UIEventHandler<Sims3.UI.UIMouseEventArgs>(OnMotiveBarMouseDown);
				motiveBarSizeReferenceWin.MouseMove += new Sims3.UI.UIEventHandler<Sims3.UI.UIMouseEventArgs>(OnMotiveBarMouseMove);
				motiveBarSizeReferenceWin.MouseUp += new Sims3.UI.UIEventHandler<Sims3.UI.UIMouseEventArgs>(OnMotiveBarMouseUp);
				// The Tag holds the MotiveID so the shared tooltip and drag handlers know which
				// motive this window belongs to; both of them check the Tag's type before casting.
				motiveBarSizeReferenceWin.Tag = (MotiveID)(winID - ControlIDs.MotiveTopWinStart);
				motiveBarSizeReferenceWin.CreateTooltipCallbackFunction = new Sims3.UI.WindowBase.CreateTooltipCallback(CreateMotiveTooltip);
			}

			// The key table must exist before any MotiveBar.Update runs, because Update reads it
			// through the static field.
			LoadMotiveMoodletBGImageKeys();

			mMotiveFunTopWin = GetChildByID((uint)ControlIDs.MotiveFunTopWin, true) as Window;
			mFunMotiveText = mMotiveFunTopWin.GetChildByID((uint)ControlIDs.MotiveText, true) as Text;

			mMotiveBladderTopWin = GetChildByID((uint)ControlIDs.MotiveBladderTopWin, true) as Window;
			mBladderMotiveText = mMotiveBladderTopWin.GetChildByID((uint)ControlIDs.MotiveText, true) as Text;
			// The bladder caption's starting color is remembered so OnMotivesChanged can restore
			// both tinted captions once a sim is no longer a mummy.
			mDefaultMotiveTextColor = mBladderMotiveText.TextColor.ARGB;
			mBladderMummyWraps = mMotiveBladderTopWin.GetChildByID((uint)ControlIDs.MotiveMumWrap, true);
			mBladderPlantSimWraps = mMotiveBladderTopWin.GetChildByID((uint)ControlIDs.MotivePlantSimWrap, true);

			mMotiveHungerTopWin = GetChildByID((uint)ControlIDs.MotiveHungerTopWin, true) as Window;
			mHungerPlantSimWraps = mMotiveHungerTopWin.GetChildByID((uint)ControlIDs.MotivePlantSimWrap, true);

			mMotiveEnergyTopWin = GetChildByID((uint)ControlIDs.MotiveEnergyTopWin, true) as Window;
			mEnergyMotiveText = mMotiveEnergyTopWin.GetChildByID((uint)ControlIDs.MotiveText, true) as Text;
			mEnergyMummyWraps = mMotiveEnergyTopWin.GetChildByID((uint)ControlIDs.MotiveMumWrap, true);

			mMotiveHygieneTopWin = GetChildByID((uint)ControlIDs.MotiveHygieneTopWin, true) as Window;
			mHygieneMotiveText = mMotiveHygieneTopWin.GetChildByID((uint)ControlIDs.MotiveText, true) as Text;
			mHygieneFrankenSimWraps = mMotiveHygieneTopWin.GetChildByID((uint)ControlIDs.MotiveFrankenSimWrap, true);
			mHygienePlantSimWraps = mMotiveHygieneTopWin.GetChildByID((uint)ControlIDs.MotivePlantSimWrap, true);

			Window motivesSocialTopLevel = GetChildByID((uint)ControlIDs.MotiveSocialTopWin, true) as Window;
			Window motivesHungerTopLeve = GetChildByID((uint)ControlIDs.MotiveHungerTopWin, true) as Window;
			
			mHungerGenieSparkle = motivesHungerTopLeve.GetChildByID((uint)ControlIDs.MotiveGenieSparkle, true);
			mBladderGenieSparkle = mMotiveBladderTopWin.GetChildByID((uint)ControlIDs.MotiveGenieSparkle, true);
			mEnergyGenieSparkle = mMotiveEnergyTopWin.GetChildByID((uint)ControlIDs.MotiveGenieSparkle, true);
			mSocialGenieSparkle = motivesSocialTopLevel.GetChildByID((uint)ControlIDs.MotiveGenieSparkle, true);
			mHygieneGenieSparkle = mMotiveHygieneTopWin.GetChildByID((uint)ControlIDs.MotiveGenieSparkle, true);
			mFunGenieSparkle = mMotiveFunTopWin.GetChildByID((uint)ControlIDs.MotiveGenieSparkle, true);

			mSocialRobotLock = motivesSocialTopLevel.GetChildByID((uint)ControlIDs.MotiveRobotLock, true);
			mHygieneRobotLock = mMotiveHygieneTopWin.GetChildByID((uint)ControlIDs.MotiveRobotLock, true);
			
			mScrollBorderOverlay = GetChildByID((uint)ControlIDs.MotiveWindowScrollBorderOverlay, true) as Window;
			mScrollBorderOverlayVampire = GetChildByID((uint)ControlIDs.MotiveWindowScrollBorderOverlayVampire, true) as Window;
			mScrollBorderOverlayUnicorn = GetChildByID((uint)ControlIDs.MotiveWindowScrollBorderOverlayUnicorn, true) as Window;
			mScrollBorderOverlayUnicornFun = mScrollBorderOverlayUnicorn.GetChildByID((uint)ControlIDs.MotiveWindowScrollBorderOverlayUnicornFun, true) as Window;
			mScrollBorderOverlayGenie = GetChildByID((uint)ControlIDs.MotiveWindowScrollBorderOverlayGenie, true) as Window;
			mScrollBorderOverlayRobot = GetChildByID((uint)ControlIDs.MotiveWindowScrollBorderOverlayRobot, true) as Window;

			Window motivesTopLevel = GetChildByID((uint)ControlIDs.MotiveSocialTopWin, true) as Window;
			mSocialMotiveText = motivesTopLevel.GetChildByID((uint)ControlIDs.MotiveText, true) as Text;

			motivesTopLevel = GetChildByID((uint)ControlIDs.MotiveHungerTopWin, true) as Window;
			mHungerMotiveText = motivesTopLevel.GetChildByID((uint)ControlIDs.MotiveText, true) as Text;
			mHudModel.SimMotivesChanged += OnMotivesChanged;
			mHudModel.SimChanged += OnSimChanged;

			// The ranges are fetched here only if no earlier panel cached them; OnSimChanged
			// overwrites them on every sim change, and the drag handler reads the same arrays.
			if (sMotiveMins == null)
			{
				sMotiveMins = mHudModel.MotiveValueMins;
			}
			if (sMotiveMaxs == null)
			{
				sMotiveMaxs = mHudModel.MotiveValueMaxs;
			}

			// All six bars are built even for babies, because mMotiveCount, not the array length,
			// limits which bars get refreshed.
			mMotiveBars = new MotiveBar[6];
			int index;
			for (index = 0; index < 6; index++)
			{
				mMotiveBars[index] = new MotiveBar(this, index, sMotiveMins[index], sMotiveMaxs[index]);
			}

			base.Init();
		}

		/// <summary>
		/// Unsubscribes before clearing the model so no handler runs against cleared fields; the
		/// static ranges and image keys are kept for the next panel.
		/// </summary>
		public override void Dispose()
		{
			mHudModel.SimMotivesChanged -= OnMotivesChanged;
			mHudModel.SimChanged -= OnSimChanged;
			mHudModel = null;
			mMotiveBars = null;

			sInstance = null;
			base.Dispose();
		}

		/// <summary>
		/// Built once and shared by every panel instance. The row is chosen by moodlet polarity (0
		/// red, 1 green, 2 neutral), and the column by control state, matching kNormal,
		/// kHighlighted and kActive in MotiveBar.Update.
		/// </summary>
		private void LoadMotiveMoodletBGImageKeys()
		{
			if (sMotiveMoodletBGImageKeys == null)
			{
				sMotiveMoodletBGImageKeys = new ResourceKey[3, 3];
				sMotiveMoodletBGImageKeys[0, 0] = ResourceKey.CreatePNGKey("moodlet_bg_red_up", 0x0);
				sMotiveMoodletBGImageKeys[0, 1] = ResourceKey.CreatePNGKey("moodlet_bg_red_over", 0x0);
				sMotiveMoodletBGImageKeys[0, 2] = ResourceKey.CreatePNGKey("moodlet_bg_red_down", 0x0);
				sMotiveMoodletBGImageKeys[1, 0] = ResourceKey.CreatePNGKey("moodlet_bg_green_up", 0x0);
				sMotiveMoodletBGImageKeys[1, 1] = ResourceKey.CreatePNGKey("moodlet_bg_green_over", 0x0);
				sMotiveMoodletBGImageKeys[1, 2] = ResourceKey.CreatePNGKey("moodlet_bg_green_down", 0x0);
				sMotiveMoodletBGImageKeys[2, 0] = ResourceKey.CreatePNGKey("moodlet_bg_neutral_up", 0x0);
				sMotiveMoodletBGImageKeys[2, 1] = ResourceKey.CreatePNGKey("moodlet_bg_neutral_over", 0x0);
				sMotiveMoodletBGImageKeys[2, 2] = ResourceKey.CreatePNGKey("moodlet_bg_neutral_down", 0x0);
			}
		}

		/// <summary>
		/// Serves both moodlet slots. MotiveBar.Update stores the shown buff in a slot's Tag and
		/// sets it to null when the slot is hidden, so an empty slot returns null and shows no
		/// tooltip.
		/// </summary>
		private Tooltip CreateMoodletTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
		{
			IBuff moodlet = parent.Tag as IBuff;
			if (moodlet != null)
			{
				Tooltip tooltip = new MoodletTooltip(moodlet);
				// The mouse position is ignored, and the tooltip is pinned to the anchor's
				// bottom-left corner in screen space, then raised by its own height so its bottom
				// edge sits there. For example, an anchor bottom at y 700 and a tooltip 120 high
				// gives a top at y 580.
				tooltipPosition = mMotiveTooltipAnchorWin.Parent.WindowToScreen(new Vector2(mMotiveTooltipAnchorWin.Area.TopLeft.x, mMotiveTooltipAnchorWin.Area.BottomRight.y));
				tooltipPosition.y -= (tooltip.TooltipWindow.Area.Height);
				return tooltip;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Uses the same placement as the moodlet tooltip, but the content comes from the MotiveID
		/// in the Tag and the current sim's info.
		/// </summary>
		private Tooltip CreateMotiveTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
		{
			if (parent.Tag is MotiveID)
			{
				MotiveID motive = (MotiveID)parent.Tag;
				Tooltip tooltip = new MotiveTooltip(motive, mHudModel.GetCurrentSimInfo());
				tooltipPosition = mMotiveTooltipAnchorWin.Parent.WindowToScreen(new Vector2(mMotiveTooltipAnchorWin.Area.TopLeft.x, mMotiveTooltipAnchorWin.Area.BottomRight.y));
				tooltipPosition.y -= (tooltip.TooltipWindow.Area.Height);
				return tooltip;
			}
			else
			{
				return null;
			}
		}

		private void UpdateMotiveBar(int index, SimInfo info)
		{
			this.mMotiveBars[index].Update(info);
		}

		/// <summary>
		/// Runs when the selected sim changes; if there is no current sim info, the panel is left
		/// as it was.
		/// </summary>
		private void OnSimChanged(ObjectGuid objectGuid)
		{
			SimInfo info = mHudModel.GetCurrentSimInfo();
			if (info != null)
			{
				// babies have no fun motive
				if (info.mAge == CASAgeGenderFlags.Baby)
				{
					// Fun is index 5, so a count of 5 makes the refresh loop stop before the fun
					// bar, and its window is hidden as well.
					mMotiveCount = 5;
					mMotiveFunTopWin.Visible = false;
				}
				else
				{
					mMotiveCount = 6;
					mMotiveFunTopWin.Visible = true;
				}

				// The ranges are read again for the new sim and pushed into all six bars,
				// including a hidden fun bar, so later redraws and drags use the new scale.
				sMotiveMins = mHudModel.MotiveValueMins;
				sMotiveMaxs = mHudModel.MotiveValueMaxs;
				for (int index = 0; index < 6; ++index)
				{
					mMotiveBars[index].SetMinMaxValues(sMotiveMins[index], sMotiveMaxs[index]);
				}

				// Calls the motives handler directly so the overlays, captions and bars match the
				// new sim without waiting for the next motive event.
				OnMotivesChanged(info);
			}
		}

		/// <summary>
		/// Each flag starting true means "hide this occult group at the end". The switch shows the
		/// group for the sim's single occult type and clears only that flag, so the cleanup blocks
		/// below hide every other group, including ones left over from a previous sim.
		/// </summary>
		private void OnMotivesChanged(SimInfo info)
		{
			// make sure all windows are turned off
			bool enableOccultMummy = true;
			bool enableOccultFrankenstein = true;
			bool enableOccultVampire = true;
			bool enableOccultUnicorn = true;
			bool enableOccultPlantSim = true;
			bool enableOccultGenie = true;
			bool enableOccultRobot = true;

			// enable specifc windows based upon occult state 
			switch (info.OccultInfo.OccultType)
			{
				case OccultTypes.Mummy:
					enableOccultMummy = false;
					mBladderMummyWraps.Visible = true;
					mEnergyMummyWraps.Visible = true;
					// update motive text colors for mummies
					mBladderMotiveText.TextColor = new Color(kMummyMotiveTextColor);
					mEnergyMotiveText.TextColor = new Color(kMummyMotiveTextColor);
					break;
				case OccultTypes.PlantSim:
					enableOccultPlantSim = false;
					mBladderPlantSimWraps.Visible = true;
					mHungerPlantSimWraps.Visible = true;
					// For plant sims, the hygiene wrap appears only for babies and toddlers; older
					// ages hide it.
					if ((info.mAge == Sims3.SimIFace.CAS.CASAgeGenderFlags.Baby) || (info.mAge == Sims3.SimIFace.CAS.CASAgeGenderFlags.Toddler))
						mHygienePlantSimWraps.Visible = true;
					else
						mHygienePlantSimWraps.Visible = false;
					break;
				case OccultTypes.Frankenstein:
					enableOccultFrankenstein=false;
					mHygieneFrankenSimWraps.Visible = true;
					break;
				case OccultTypes.Vampire:
					enableOccultVampire=false;
					mScrollBorderOverlay.Visible = false;
					mScrollBorderOverlayVampire.Visible = true;
					break;
				case OccultTypes.Unicorn:
					// El unicornios have scrolls
					enableOccultUnicorn = false;
					mScrollBorderOverlayUnicorn.Visible = true;
					// Child unicorns get the unicorn scroll overlay but not its fun piece.
					if(info.mAge==CASAgeGenderFlags.Child)
						mScrollBorderOverlayUnicornFun.Visible=false;
					else
						mScrollBorderOverlayUnicornFun.Visible = true;
					break;
				case OccultTypes.Genie:
					enableOccultGenie = false;
					// Genie sparkles follow the occult info's ShowMotiveOverlays flag instead of
					// always showing.
					mHungerGenieSparkle.Visible = info.OccultInfo.ShowMotiveOverlays;
					mBladderGenieSparkle.Visible = info.OccultInfo.ShowMotiveOverlays;
					mEnergyGenieSparkle.Visible = info.OccultInfo.ShowMotiveOverlays;
					mSocialGenieSparkle.Visible = info.OccultInfo.ShowMotiveOverlays;
					mHygieneGenieSparkle.Visible = info.OccultInfo.ShowMotiveOverlays;
					mFunGenieSparkle.Visible = info.OccultInfo.ShowMotiveOverlays;
					mScrollBorderOverlay.Visible = false;
					mScrollBorderOverlayGenie.Visible = true;
					break;
				case OccultTypes.Robot:
					enableOccultRobot = false;
					mScrollBorderOverlayRobot.Visible = true;
					// Each robot lock is shown when the model flag it reads is false.
					mSocialRobotLock.Visible = !mHudModel.RobotSocialMotiveEnabled;
					mHygieneRobotLock.Visible = !mHudModel.RobotFunMotiveEnabled;					
					break;
			}

			// The caption keys come from the occult info, so an occult type can rename a motive;
			// the captions are set again on every call.
			mBladderMotiveText.Caption = Responder.Instance.LocalizationModel.LocalizeString(info.OccultInfo.GetMotiveNameKey(MotiveID.Bladder));
			mEnergyMotiveText.Caption = Responder.Instance.LocalizationModel.LocalizeString(info.OccultInfo.GetMotiveNameKey(MotiveID.Energy));
			mFunMotiveText.Caption = Responder.Instance.LocalizationModel.LocalizeString(info.OccultInfo.GetMotiveNameKey(MotiveID.Fun));
			mHungerMotiveText.Caption = Responder.Instance.LocalizationModel.LocalizeString(info.OccultInfo.GetMotiveNameKey(MotiveID.Hunger));
			mSocialMotiveText.Caption = Responder.Instance.LocalizationModel.LocalizeString(info.OccultInfo.GetMotiveNameKey(MotiveID.Social));
			mHygieneMotiveText.Caption = Responder.Instance.LocalizationModel.LocalizeString(info.OccultInfo.GetMotiveNameKey(MotiveID.Hygiene));

			// now turn off anything that was turned on - this is at the bottom here 
			// to overide anything that someone may have changed
			if(enableOccultMummy)
			{
				mBladderMummyWraps.Visible = false;
				mEnergyMummyWraps.Visible = false;
				mBladderMotiveText.TextColor = new Color(mDefaultMotiveTextColor);
				mEnergyMotiveText.TextColor = new Color(mDefaultMotiveTextColor);
			}
			if (enableOccultPlantSim)
			{
				mBladderPlantSimWraps.Visible = false;
				mHungerPlantSimWraps.Visible = false;
				mHygienePlantSimWraps.Visible = false;
			}
			if (enableOccultFrankenstein)
			{
				mHygieneFrankenSimWraps.Visible = false;
			}
			if (enableOccultVampire)
			{
				// The plain scroll border is shared by the vampire and genie blocks. With neither
				// type, both blocks set it to true. For a vampire, only the genie block runs and
				// sets it false. For a genie, only this block runs and sets it false. So it shows
				// only when the sim is neither type.
				mScrollBorderOverlay.Visible = enableOccultGenie;
				mScrollBorderOverlayVampire.Visible = false;
			}
			if (enableOccultGenie)
			{
				mHungerGenieSparkle.Visible = false;
				mBladderGenieSparkle.Visible = false;
				mEnergyGenieSparkle.Visible = false;
				mSocialGenieSparkle.Visible = false;
				mHygieneGenieSparkle.Visible = false;
				mFunGenieSparkle.Visible = false;
				mScrollBorderOverlay.Visible = enableOccultVampire;
				mScrollBorderOverlayGenie.Visible = false;
			}
			if (enableOccultUnicorn)
			{
				mScrollBorderOverlayUnicorn.Visible = false;
				mScrollBorderOverlayUnicornFun.Visible = false;
			}
			if (enableOccultRobot)
			{
				mScrollBorderOverlayRobot.Visible = false;
				mSocialRobotLock.Visible = false;
				mHygieneRobotLock.Visible = false;
			}
			// foals get no funbar
			if (info.mIsFoal)
			{
				mMotiveFunTopWin.Visible = false;
			}
			// refresh data on all active motives
			for (int index = 0; index < mMotiveCount; ++index)
			{
				UpdateMotiveBar(index, info);
			}
		}

		/// <summary>
		/// A left press with cheats on captures the mouse to this bar, so move and release events
		/// keep coming here even when the cursor leaves the bar.
		/// </summary>
		void OnMotiveBarMouseDown(WindowBase sender, Sims3.UI.UIMouseEventArgs eventArgs)
		{
			if ((eventArgs.MouseKey == MouseKeys.kMouseLeft) && mHudModel.CheatsEnabled)
			{
				UIManager.SetCaptureTarget(InputContext.kICMouse, sender);
				eventArgs.Handled = true;
			}
		}

		void OnMotiveBarMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Only the bar holding the capture reacts, so plain hovering never changes a motive.
			if ((UIManager.GetCaptureTarget(InputContext.kICMouse) == sender) && mHudModel.CheatsEnabled && sender.Tag is MotiveID)
			{
				MotiveID motive = (MotiveID)sender.Tag; 
				// The mouse x is divided by the bar width, clamped to 0..1, and then mapped
				// linearly onto the motive's range. For example, x 150 on a 200-wide bar gives
				// 0.75, and a range of -100..100 gives a value of 50.
				float fillPercentage = Math.Min(1.0f, Math.Max(0.0f, eventArgs.MousePosition.x / sender.Area.Width));
				float minValue = sMotiveMins[(int)motive];
				float maxValue = sMotiveMaxs[(int)motive];
				float motiveValue = (maxValue - minValue) * fillPercentage + minValue;
				mHudModel.SetMotiveValue(motive, motiveValue);
			}
		}

		void OnMotiveBarMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Releases the capture only if this bar holds it, which ends the drag.
			if ((eventArgs.MouseKey == MouseKeys.kMouseLeft) && mHudModel.CheatsEnabled && (UIManager.GetCaptureTarget(InputContext.kICMouse) == sender))
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, sender);
				eventArgs.Handled = true;
			}
		}


		/// <summary>
		/// Child window IDs in the layout. Each Start equals its first entry and each Count is one
		/// past the last entry, marking the ranges that the loops walk: six top windows, three plus
		/// arrows and three minus arrows.
		/// </summary>
		enum ControlIDs
		{
			MotiveTooltipAnchorWin = 0x6FDDD0,
			MotiveTopWinStart = 0x6FDDE00,
			MotiveHungerTopWin = 0x6FDDE00,
			MotiveBladderTopWin = 0x6FDDE01,
			MotiveEnergyTopWin = 0x6FDDE02,
			MotiveSocialTopWin = 0x6FDDE03,
			MotiveHygieneTopWin = 0x6FDDE04,
			MotiveFunTopWin = 0x6FDDE05,
			MotiveTopWinCount = 0x6FDDE06,
			MotiveMoodletBGLeft = 0x6FDDF00,
			MotiveMoodletBGRight = 0x6FDDF01,
			MotiveBarSizeReferenceWin = 0x6FDDF02,
			MotiveBarSizeControlWin = 0x6FDDF03,
			MotiveBarForegroundFillWin = 0x6FDDF04,
			MotiveBarBackgroundFillWin = 0x6FDDF05,
			MotiveArrowPlusStart = 0x6FDE000,
			MotiveArrowPlus1 = 0x6FDE000,
			MotiveArrowPlus2 = 0x6FDE001,
			MotiveArrowPlus3 = 0x6FDE002,
			MotiveArrowPlusCount = 0x6FDE003,
			MotiveArrowMinusStart = 0x6FDE010,
			MotiveArrowMinus1 = 0x6FDE010,
			MotiveArrowMinus2 = 0x6FDE011,
			MotiveArrowMinus3 = 0x6FDE012,
			MotiveArrowMinusCount = 0x6FDE013,
			MotiveArrowTopLevelWin = 0x6FDE100,
			MotiveText = 0x6FE0000,
			MotiveMumWrap = 0x6FE0001,
			MotiveFrankenSimWrap = 0x6FE0002,
			MotiveGenieSparkle = 0x6FE0005,
			MotivePlantSimWrap = 0xE7181D0,
			MotiveRobotLock = 0xE7181D1,
			MotiveWindowScrollBorderOverlay = 0x6FF0000,
			MotiveWindowScrollBorderOverlayVampire = 0x6FF0001,
			MotiveWindowScrollBorderOverlayUnicorn = 0x6FF0002,
			MotiveWindowScrollBorderOverlayUnicornFun = 0x6FF0003,
			MotiveWindowScrollBorderOverlayGenie = 0x6FF0004,
			MotiveWindowScrollBorderOverlayRobot = 0x6FF0005
		}

		/// <summary>
		/// ARGB color applied to the bladder and energy captions while the sim is a mummy.
		/// </summary>
		private const uint kMummyMotiveTextColor = 0xFFCBC7B6;

		private static Layout sLayout;
		private static MotivesPanel sInstance;

		/// <summary>
		/// Indexed by motive index 0 to 5, shared by the bars' setup and the drag handler, and
		/// replaced on each sim change.
		/// </summary>
		private static float[] sMotiveMins;
		private static float[] sMotiveMaxs;
		/// <summary>
		/// Filled once by LoadMotiveMoodletBGImageKeys and read directly by MotiveBar.Update.
		/// </summary>
		private static ResourceKey[,] sMotiveMoodletBGImageKeys;

		private IHudModel mHudModel;

		private Window mMotiveTooltipAnchorWin;

		private Window mMotiveFunTopWin;
		private Window mMotiveBladderTopWin;
		private Window mMotiveEnergyTopWin;
		private Window mMotiveHygieneTopWin;
		private Window mMotiveHungerTopWin;

		private MotiveBar[] mMotiveBars;

		private Text mBladderMotiveText;
		private Text mEnergyMotiveText;
		private Text mHygieneMotiveText;
		private Text mSocialMotiveText;
		private Text mHungerMotiveText;
		private Text mFunMotiveText;

		private WindowBase mBladderPlantSimWraps;
		private WindowBase mHungerPlantSimWraps;
		private WindowBase mHygienePlantSimWraps;
		private WindowBase mBladderMummyWraps;
		private WindowBase mEnergyMummyWraps;
		private WindowBase mHygieneFrankenSimWraps;
		private WindowBase mHungerGenieSparkle;
		private WindowBase mBladderGenieSparkle;
		private WindowBase mEnergyGenieSparkle;
		private WindowBase mSocialGenieSparkle;
		private WindowBase mHygieneGenieSparkle;
		private WindowBase mFunGenieSparkle;
		private WindowBase mSocialRobotLock;
		private WindowBase mHygieneRobotLock;

		private WindowBase mScrollBorderOverlay;
		private WindowBase mScrollBorderOverlayVampire;
		private WindowBase mScrollBorderOverlayUnicorn;
		private WindowBase mScrollBorderOverlayUnicornFun;
		private WindowBase mScrollBorderOverlayGenie;
		private WindowBase mScrollBorderOverlayRobot;

		private uint mDefaultMotiveTextColor;
		/// <summary>
		/// The number of leading motive bars refreshed by OnMotivesChanged: 5 for babies and 6
		/// otherwise.
		/// </summary>
		private int mMotiveCount = 6;

		/// <summary>
		/// Holds one motive's child windows and value range. Update maps the sim's motive value
		/// onto the bar width, tints the fills, fills one moodlet slot and sets the trend arrows.
		/// </summary>
		private class MotiveBar
		{
			private const int kArrowPlusCount = 3;
			private const int kArrowMinusCount = 3;

			private readonly MotivesPanel mParent;
			private readonly int mIndex;

			private float mValueMin;
			private float mValueMax;
			/// <summary>
			/// Caches 1/(max-min) so Update can multiply instead of divide; it is recomputed
			/// whenever the range changes.
			/// </summary>
			private float mValueInvRange;
			
			WindowBase mTopLevelMotiveWin;
			WindowBase mSizeReferenceWin;
			WindowBase mSizeControlWin;
			WindowBase mBackgroundFillWin;
			WindowBase mForegroundFillWin;
			WindowBase mMoodletNegativeWin;
			Window mMoodletNegativeBGImageWin;
			Window mMoodletNegativeIconWin;
			WindowBase mMoodletPositiveWin;
			Window mMoodletPositiveBGImageWin;
			Window mMoodletPositiveIconWin;
			WindowBase mArrowTopLevelWin;
			WindowBase[] mArrowPlusWins = new WindowBase[kArrowPlusCount];
			WindowBase[] mArrowMinusWins = new WindowBase[kArrowMinusCount];

			public MotiveBar(MotivesPanel parent, int index, float min, float max)
			{
				mParent = parent;
				mIndex = index;
				mValueMin = min;
				mValueMax = max;
				mValueInvRange = 1.0f / (max - min);

				// Adding the bar index to the start ID picks this bar's top window, the same
				// mapping Init's loop uses.
				mTopLevelMotiveWin = mParent.GetChildByID((uint)(ControlIDs.MotiveTopWinStart + mIndex), true);
				mSizeReferenceWin = mTopLevelMotiveWin.GetChildByID((uint)ControlIDs.MotiveBarSizeReferenceWin, true);
				mSizeControlWin = mTopLevelMotiveWin.GetChildByID((uint)ControlIDs.MotiveBarSizeControlWin, true);
				mBackgroundFillWin = mTopLevelMotiveWin.GetChildByID((uint)ControlIDs.MotiveBarBackgroundFillWin, true);
				mForegroundFillWin = mTopLevelMotiveWin.GetChildByID((uint)ControlIDs.MotiveBarForegroundFillWin, true);
				mMoodletNegativeWin = mTopLevelMotiveWin.GetChildByID((uint)ControlIDs.MotiveMoodletBGLeft, true);
				// Inside each moodlet slot, child 1 is the icon and child 2 is the background
				// image.
				mMoodletNegativeIconWin = mMoodletNegativeWin.GetChildByID(1, true) as Window;
				mMoodletNegativeBGImageWin = mMoodletNegativeWin.GetChildByID(2, true) as Window;
				mMoodletPositiveWin = mTopLevelMotiveWin.GetChildByID((uint)ControlIDs.MotiveMoodletBGRight, true);
				mMoodletPositiveIconWin = mMoodletPositiveWin.GetChildByID(1, true) as Window;
				mMoodletPositiveBGImageWin = mMoodletPositiveWin.GetChildByID(2, true) as Window;
				mArrowTopLevelWin = mTopLevelMotiveWin.GetChildByID((uint)ControlIDs.MotiveArrowTopLevelWin, true);
				mArrowPlusWins = new WindowBase[kArrowPlusCount];
				mArrowMinusWins = new WindowBase[kArrowMinusCount];
				for (uint arrowIndex = 0; arrowIndex < kArrowPlusCount; arrowIndex++)
				{
					// The arrow windows have consecutive IDs from their start ID, so the loop
					// index is added to it.
					mArrowPlusWins[arrowIndex] = mArrowTopLevelWin.GetChildByID((uint)ControlIDs.MotiveArrowPlusStart + arrowIndex, true);
				}
				for (uint arrowIndex = 0; arrowIndex < kArrowMinusCount; arrowIndex++)
				{
					mArrowMinusWins[arrowIndex] = mArrowTopLevelWin.GetChildByID((uint)ControlIDs.MotiveArrowMinusStart + arrowIndex, true);
				}
			}

			public void Update(SimInfo info)
			{
				// mIndex selects the motive from the sim info in the same order as the top
				// windows.
				MotiveInfo motive = info.mMotives[mIndex];

				//
				// update size control
				//

				Rect sizeControlArea = mSizeControlWin.Area;

				// The fraction is the value's position within the range, used as is. For example,
				// a range of -100..100 with value 0 gives 0.5, so with a reference width of 180
				// the right edge lands 90 past the left.
				float fillPercentage = (motive.mValue - mValueMin) * mValueInvRange;

				// the reference window holds the size when 100% full and the aspect ratio for drawing
				sizeControlArea.Set(sizeControlArea.TopLeft.x,
									sizeControlArea.TopLeft.y, 
									sizeControlArea.TopLeft.x + (fillPercentage * mSizeReferenceWin.Area.Width),
									sizeControlArea.BottomRight.y);

				mSizeControlWin.Area = sizeControlArea;

				//
				// recolor the images for background/foreground
				//
				mBackgroundFillWin.ShadeColor = motive.mBackColor;
				mForegroundFillWin.ShadeColor = motive.mFillColor;

				//
				// update moodlet images
				//

				IBuff moodlet = motive.mMoodlet;
				if (moodlet != null)
				{
					// Positive moodlets go in the right slot with green backgrounds. Neutral and
					// negative moodlets go in the left slot, with neutral or red backgrounds. The
					// unused slot is hidden and its Tag cleared so its tooltip returns null.
					if (moodlet.UIBuffPolarity == BuffPolarity.Positive)
					{
						mMoodletNegativeWin.Tag = null;
						mMoodletNegativeWin.Visible = false;

						// use thumbnail as it will be updated
						(mMoodletPositiveIconWin.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(moodlet.ThumbKey);
						mMoodletPositiveIconWin.Invalidate();
						mMoodletPositiveWin.Tag = motive.mMoodlet;

						StdDrawable stateDraw = mMoodletPositiveBGImageWin.Drawable as StdDrawable;
						// Row 1 of the key table supplies the green images for the three control
						// states.
						stateDraw[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[1, 0]);
						stateDraw[DrawableBase.ControlStates.kHighlighted] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[1, 1]); ;
						stateDraw[DrawableBase.ControlStates.kActive] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[1, 2]); ;
						mMoodletPositiveBGImageWin.Invalidate();

						mMoodletPositiveWin.Visible = true;
					}
					else
					{
						mMoodletPositiveWin.Tag = null;
						mMoodletPositiveWin.Visible = false;

						// use thumbnail as it will be updated
						(mMoodletNegativeIconWin.Drawable as ImageDrawable).Image = UIManager.LoadUIImage(moodlet.ThumbKey);
						mMoodletNegativeIconWin.Invalidate();
						mMoodletNegativeWin.Tag = motive.mMoodlet;

						StdDrawable stateDraw = mMoodletNegativeBGImageWin.Drawable as StdDrawable;
						// Neutral moodlets use row 2 of the key table, and every other
						// non-positive polarity uses the red row 0.
						if (moodlet.UIBuffPolarity == BuffPolarity.Neutral)
						{
							stateDraw[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[2, 0]);
							stateDraw[DrawableBase.ControlStates.kHighlighted] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[2, 1]); ;
							stateDraw[DrawableBase.ControlStates.kActive] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[2, 2]); ;
						}
						else
						{
							stateDraw[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[0, 0]);
							stateDraw[DrawableBase.ControlStates.kHighlighted] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[0, 1]); ;
							stateDraw[DrawableBase.ControlStates.kActive] = UIManager.LoadUIImage(MotivesPanel.sMotiveMoodletBGImageKeys[0, 2]); ;
						}
						mMoodletNegativeBGImageWin.Invalidate();

						mMoodletNegativeWin.Visible = true;
					}
				}
				else
				{
					mMoodletPositiveWin.Tag = null;
					mMoodletNegativeWin.Tag = null;
					mMoodletNegativeWin.Visible = false;
					mMoodletPositiveWin.Visible = false;
				}

				//
				// update arrows
				//

				if (!(mArrowTopLevelWin.Tag is int))
				{
					mArrowTopLevelWin.Tag = 0;
				}

				if ((int)mArrowTopLevelWin.Tag != motive.mArrowValue)
				{
					// arrow state
					SetArrowState(motive.mArrowValue);
					mArrowTopLevelWin.Tag = motive.mArrowValue;
				}
			}

			/// <summary>
			/// A positive value shows that many plus arrows and a negative value that many minus
			/// arrows, capped at three each. For example, -2 hides every plus arrow and shows minus
			/// arrows 0 and 1, while 0 hides all of them.
			/// </summary>
			private void SetArrowState(int arrowIndex)
			{
				int plusIndex;
				for (plusIndex = 0; plusIndex < kArrowPlusCount; plusIndex++)
				{
					 mArrowPlusWins[plusIndex].Visible = plusIndex < arrowIndex;
				}

				int minusCount = -arrowIndex;
				for (int minusIndex = 0; minusIndex < kArrowMinusCount; minusIndex++)
				{
					mArrowMinusWins[minusIndex].Visible = minusIndex < minusCount;
				}
			}

			/// <summary>
			/// Called from OnSimChanged. The new range only affects the fill width at the next
			/// Update, because nothing is redrawn here.
			/// </summary>
			public void SetMinMaxValues(float min, float max)
			{
				mValueMin = min;
				mValueMax = max;
				mValueInvRange = 1.0f / (max - min);
			}
		}
	}
}
