/*
 * Drives the HUD strips of portrait buttons for the active household: one strip for human Sims and
 * one for pets, each with eight fixed layout slots. Init binds every slot to its child windows,
 * subscribes to HUD model events and fills both strips, and Dispose undoes the same subscriptions
 * and the image-cache reference. PopulateSkewer empties all slots, fills them from the model's
 * lists and resizes each strip with its bottom edge held in place. The other event handlers find
 * the slot holding a given Sim and refresh only its button, mood or icons. Clicks select a Sim or
 * move the camera to it, and drags onto a button add objects to that Sim's inventory.
 */
using System.Collections.Generic;
using Sims3.Gameplay.UI;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    class Skewer : Window
    {
		/// <summary>
		/// Slot containers are found by First + index across the whole tree, while the small values
		/// 1 to 7 and 10 are IDs of children inside one slot container.
		/// </summary>
		private enum ControlIDs : uint
		{
			Base                = 0xF6FDA500,
			HouseholdWindow     = 0xF6FDA500,
			HouseholdButtonFirst = 0xF6FDA501,
			HouseholdButtonLast = 0xF6FDA508,
			HouseholdSkwewer    = 0xF6FDA510,

			PetWindow				= 0xF6FDA520,
			PetButtonFirst			= 0xF6FDA521,
			PetButtonLast			= 0xF6FDA528,
			PetSkewer				= 0xF6FDA530,

			SkewerThumbWindow    = 1,
			SkewerMoodWindow     = 2,
			SkewerSimSelectButton = 3,
			SkewerGotoButton     = 4,
			SkewerGroupButton	 = 5,
			SkewerDateButton	 = 6,
			SkewerFollowNotifyWindow = 7,
			SkewerEnsorcelButton = 10,
			SkewerRobotBackground = 0x0FA22920,
		}
		/// <summary>
		/// Handles into one slot container of the layout, plus the Sim shown there. Because this is
		/// a struct, a copy from foreach can still change the windows it points at, but changes to
		/// its own fields, such as mbShouldShowFollowNotify or mSimInfo, only stick when written
		/// through the array index.
		/// </summary>
		private struct SkewerItem
		{
			public Window	mContainer;
			public Window	mMood;
			public Window	mThumb;
			public Button	mButton;
			public Button	mGoButton;
			public SimInfo	mSimInfo;
			public Button	mGroupButton;
			public Button	mDateButton;
			public WindowBase   mFollowNotification;
			/// <summary>
			/// Remembered follow-icon state, which OnSimChanged reapplies every time the selection
			/// changes.
			/// </summary>
			public bool			mbShouldShowFollowNotify;
			public Button		mEnsorcelButton;
		};

		/// <summary>
		/// Exactly kMaxSims slots in each array; Init binds slot i to container
		/// HouseholdButtonFirst + i or PetButtonFirst + i, and an empty slot holds a null mSimInfo.
		/// </summary>
		private SkewerItem[]	mHouseholdItems = new SkewerItem[kMaxSims];
		private SkewerItem[]	mPetItems = new SkewerItem[kMaxSims];

		private IHudModel		mHudModel;

		private Window			mHouseholdSkewer;
		private Window			mPetsSkewer;

		private const uint		kMaxSims = 8;

		private const float		kHouseholdSkewerBaseSize = 118; // essentially the height of a skewer item
		private const float		kHouseholdSkewerDeltaSize = 60; // height needed, if more than one Sim
		private const float		kPetSkewerBaseSize = 100;
		private const float		kPetSkewerDeltaSize = 46;

		/// <summary>
		/// Two left clicks on the current Sim less than this many seconds apart count as a double
		/// click in OnHouseholdSimButtonMouseDown.
		/// </summary>
		const float kDoubleClickTimeS = .25f;
		StopWatch mDoubleClickTimer;

		private static Layout	sLayout;
		
		internal static void Load() 
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey( "HUDSkewer", 0 );

			sLayout = UIManager.LoadLayoutAndAddToWindow( key, UICategory.NewHUD );
		}
        /// <summary>
        /// Clears the static instance before disposing the layout, so Instance and the position
        /// queries stop returning this window.
        /// </summary>
        internal static void Unload()
		{
			sInstance = null;

			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
		}

		private static Skewer sInstance;
		public Skewer(uint winHandle) : base(winHandle)
		{
			mHudModel = HudController.Instance.Model;
		}

		/// <summary>
		/// Returns the screen position of the household strip's top-left corner, which moves as the
		/// strip resizes; with no visible instance it returns the screen's bottom-right corner.
		/// </summary>
		internal static Vector2 GetMinumumSimSkewerPosition()
		{
			if (sInstance != null && sInstance.Visible)
				return sInstance.mHouseholdSkewer.WindowToScreen(new Vector2(0, 0));

            return UIManager.ScreenArea.BottomRight;
        }

		/// <summary>
		/// Works like the household query but also requires the pet strip itself to be visible, and
		/// returns Vector2.Invalid otherwise.
		/// </summary>
		internal static Vector2 GetMinumumPetSkewerPosition()
		{
			if (sInstance != null && sInstance.Visible && sInstance.mPetsSkewer.Visible)
				return sInstance.mPetsSkewer.WindowToScreen(new Vector2(0, 0));

            return Vector2.Invalid;
        }

		internal static Skewer Instance
		{
			get { return sInstance; }
		}

		public override void Init()
		{
			sInstance = this;

			// Paired with ReleaseCacheReference in Dispose.
			mHudModel.SimImageCache().AddCacheReference();

			uint i;
			// For i from 0 to 7 the container IDs run from 0xF6FDA501 to 0xF6FDA508, which is the
			// HouseholdButtonLast value.
			for (i = 0; i < kMaxSims; i++)
			{
				this.mHouseholdItems[i].mContainer = GetChildByID((uint)ControlIDs.HouseholdButtonFirst + i, true) as Window;
				this.mHouseholdItems[i].mButton = this.mHouseholdItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerSimSelectButton, false) as Button;
				// Buttons in both strips share the same mouse and drag handlers, which read the
				// Sim from the button's Tag.
				this.mHouseholdItems[i].mButton.MouseDown += OnHouseholdSimButtonMouseDown;

                this.mHouseholdItems[i].mButton.DragEnter += OnHouseholdSimButtonDragEnter;
                this.mHouseholdItems[i].mButton.DragDrop += OnHouseholdSimButtonDragDrop;

                this.mHouseholdItems[i].mGoButton = this.mHouseholdItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerGotoButton, false) as Button;
				this.mHouseholdItems[i].mGoButton.Click += OnGoHome;
				this.mHouseholdItems[i].mMood = this.mHouseholdItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerMoodWindow, false) as Window;
				this.mHouseholdItems[i].mThumb = this.mHouseholdItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerThumbWindow, false) as Window;
				this.mHouseholdItems[i].mGroupButton = this.mHouseholdItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerGroupButton, false) as Button;
				this.mHouseholdItems[i].mDateButton = this.mHouseholdItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerDateButton, false) as Button;
				// Group and date buttons share one handler; UpdateButton stores the Sim's
				// ObjectGuid in each one's Tag.
				this.mHouseholdItems[i].mGroupButton.MouseUp += OnGroupButtonMouseUpEvent;
				this.mHouseholdItems[i].mDateButton.MouseUp += OnGroupButtonMouseUpEvent;

				this.mHouseholdItems[i].mFollowNotification = this.mHouseholdItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerFollowNotifyWindow, false);
				this.mHouseholdItems[i].mbShouldShowFollowNotify = false;
                this.mHouseholdItems[i].mEnsorcelButton = this.mHouseholdItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerEnsorcelButton, false) as Button;
				this.mHouseholdItems[i].mSimInfo = null;
			}
			for (i = 0; i < kMaxSims; i++)
			{
				this.mPetItems[i].mContainer = this.GetChildByID((uint)ControlIDs.PetButtonFirst + i, true) as Window;
				// The literal child IDs 3, 2, 1 and 4 used here match SkewerSimSelectButton,
				// SkewerMoodWindow, SkewerThumbWindow and SkewerGotoButton. Pet slots bind no
				// group or date button, so those fields stay null and later code checks for that.
				this.mPetItems[i].mButton = this.mPetItems[i].mContainer.GetChildByID(3, false) as Button;
				this.mPetItems[i].mButton.MouseDown += this.OnHouseholdSimButtonMouseDown;

                this.mPetItems[i].mButton.DragEnter += this.OnHouseholdSimButtonDragEnter;
                this.mPetItems[i].mButton.DragDrop += this.OnHouseholdSimButtonDragDrop;

                this.mPetItems[i].mMood = this.mPetItems[i].mContainer.GetChildByID(2, false) as Window;
				this.mPetItems[i].mThumb = this.mPetItems[i].mContainer.GetChildByID(1, false) as Window;


				this.mPetItems[i].mGoButton = this.mPetItems[i].mContainer.GetChildByID(4, false) as Button;
				this.mPetItems[i].mGoButton.Click += this.OnGoHome;

				this.mPetItems[i].mFollowNotification = this.mPetItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerFollowNotifyWindow, false);
				this.mPetItems[i].mbShouldShowFollowNotify = false;
                this.mPetItems[i].mSimInfo = null;

                this.mPetItems[i].mEnsorcelButton = this.mPetItems[i].mContainer.GetChildByID((uint)ControlIDs.SkewerEnsorcelButton, false) as Button;
            }
            // For some reason the skewers don't show up a lot of the time in the
            // demo. This is really annoying when you are in the room designer.
            WindowBase demoSkewer = this.GetChildByID((uint)(ControlIDs.Base) + 0x20, true);
            // Base plus 0x20 is 0xF6FDA520, the PetWindow ID, so the pet strip's window is the one
            // forced visible here.
            demoSkewer.Visible = true;

			this.mHouseholdSkewer = this.GetChildByID((uint)ControlIDs.HouseholdSkwewer, true) as Window;
			this.mPetsSkewer = this.GetChildByID((uint)ControlIDs.PetSkewer, true) as Window;



			// Dispose removes every subscription made here, so any handler added to this list must
			// also be removed there.
			this.mHudModel.SimChanged += OnSimChanged;
			this.mHudModel.SimAppearanceChanged += OnSimAppearanceChanged;
			this.mHudModel.HouseholdChanged += OnHouseholdChanged;
			this.mHudModel.SimMoodChanged += OnMoodChanged;
			this.mHudModel.SimMoodValueChanged += OnMoodValueChanged;
			this.mHudModel.SkewerNotificationChanged += OnUpdateIconNotification;
			this.mHudModel.SimLotChanged += OnSimLotChanged;
            this.mHudModel.SimRoomChanged += OnSimRoomChanged;
            this.mHudModel.SimAgeChanged += OnSimAgeChanged;
            this.mHudModel.SimNameChanged += OnSimNameChanged;
			this.mHudModel.RefreshCurrentSimInfoSkewer += OnRefreshCurrentSimInfoSkewer;
			
			// Runs only after the strip windows and all slots are bound, because PopulateSkewer
			// writes to them.
			PopulateSkewers();

			// The timer is created once and kept across later Init calls.
			if (mDoubleClickTimer == null)
				mDoubleClickTimer = StopWatch.Create(StopWatch.TickStyles.Seconds);
			ILocalizationModel loc = Responder.Instance.LocalizationModel;
		}

		/// <summary>
		/// Releases the cache reference and unsubscribes from the model before base disposal, so
		/// the model no longer calls these handlers.
		/// </summary>
		public override void Dispose()
		{
			mHudModel.SimImageCache().ReleaseCacheReference();

			this.mHudModel.SimChanged -= OnSimChanged;
			this.mHudModel.SimAppearanceChanged -= OnSimAppearanceChanged;
			this.mHudModel.HouseholdChanged -= OnHouseholdChanged;
			this.mHudModel.SimMoodChanged -= OnMoodChanged;
			this.mHudModel.SimMoodValueChanged -= OnMoodValueChanged;
            this.mHudModel.SkewerNotificationChanged -= OnUpdateIconNotification;
			this.mHudModel.SimLotChanged -= OnSimLotChanged;
            this.mHudModel.SimRoomChanged -= OnSimRoomChanged;
            this.mHudModel.SimAgeChanged -= OnSimAgeChanged;
            this.mHudModel.SimNameChanged -= OnSimNameChanged;
			this.mHudModel.RefreshCurrentSimInfoSkewer -= OnRefreshCurrentSimInfoSkewer;

			sInstance = null;

			base.Dispose();
		}

		/// <summary>
		/// Refreshes the current Sim's slot without a new thumbnail, trying the household strip
		/// first and the pet strip only if no household slot holds that Sim.
		/// </summary>
		private void OnRefreshCurrentSimInfoSkewer()
		{
			SimInfo simInfo = this.mHudModel.GetCurrentSimInfo();

			if (UpdateForMoodChange(ref this.mHouseholdItems, simInfo, false))
				return;

			UpdateForMoodChange(ref this.mPetItems, simInfo, false);
		}

		/// <summary>
		/// A lot change is handled exactly like a room change.
		/// </summary>
		private void OnSimLotChanged(ulong lotID, bool isHome)
		{
            this.OnSimRoomChanged();
		}

        private void OnSimRoomChanged()
		{
            SimInfo simInfo = this.mHudModel.GetCurrentSimInfo();

            if (UpdateForMoodChange(ref this.mHouseholdItems, simInfo, false))
                return;

            UpdateForMoodChange(ref this.mPetItems, simInfo, false);
		}

		/// <summary>
		/// A left click on a different Sim asks the model to select it, and a left click on the
		/// current Sim moves the camera to it. If that click comes within kDoubleClickTimeS of the
		/// previous left click, a zoom sound also plays: zoom-out when the Sim view zoom is above
		/// the camera's target zoom, zoom-in when it is below, and nothing when the two are nearly
		/// equal. A right click attaches the camera to the Sim and marks the event handled.
		/// </summary>
		private void OnHouseholdSimButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			Button button = sender as Button;
			// An empty slot has a null Tag, so clicks on it do nothing.
			if (button != null && button.Tag != null)
			{
				Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.SimSkewerClicked);

				SimInfo simInfo = (SimInfo)button.Tag;
				if(eventArgs.MouseKey == MouseKeys.kMouseLeft)
				{
					bool success = true;
					if (mHudModel.GetCurrentSimInfo() == simInfo)
					{
						mHudModel.MoveCameraToSim(simInfo.mGuid);

						if (mDoubleClickTimer.IsRunning() && mDoubleClickTimer.GetElapsedTimeFloat() < kDoubleClickTimeS)
						{
							float to_zoom = CameraController.GetZoom();
							float current_zoom = Responder.Instance.CameraModel.GetViewZoom(CameraView.SimView);

							if (!MathUtils.IsSimilar(current_zoom, to_zoom))
							{
								if (current_zoom > to_zoom)
								{
									Audio.StartSound("ui_button_preset_zoom_out");
								}
								else
								{
									Audio.StartSound("ui_button_preset_zoom_in");
								}
							}
						}
					}
					else
					{
						success = mHudModel.SelectSim(simInfo.mGuid);
					}
					// Restarted on every left click, whether or not it selected anything, so the
					// double-click window runs from the previous left click.
					mDoubleClickTimer.Restart();
					// When selection fails, a Sim recallable from the passport is offered for
					// recall. OnSimChanged then reruns for the Sim that is still current, which
					// puts the selection back on its button.
					if (!success)
					{
						if (Responder.Instance.PassportModel.IsSimRecallableFromPassport(simInfo))
						{
							mHudModel.CheckPassportForRecall(simInfo);
						}
						OnSimChanged(mHudModel.GetCurrentSimInfo().mGuid);
					}
				}
				else if (eventArgs.MouseKey == MouseKeys.kMouseRight)
				{
					mHudModel.AttachCameraToSim(simInfo.mGuid);
					// Keeps a right-clicked button from looking selected when its Sim is not the
					// current one.
					if (mHudModel.GetCurrentSimInfo() != simInfo)
						button.Selected = false;

					eventArgs.Handled = true;
				}
			}
		}

		/// <summary>
		/// Sets Result to whether the hovered Sim's inventory accepts the object being dragged in
		/// the scene. If the drag is not LiveDragData, or the Sim has no inventory, Result is left
		/// untouched.
		/// </summary>
		private void OnHouseholdSimButtonDragEnter(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				SceneMgrWindow sceneMgrWindow = UIManager.GetSceneWindow() as SceneMgrWindow;

				SimInfo simInfo = sender.Tag as SimInfo;

				if (sceneMgrWindow != null && simInfo != null)
				{
					IInventory inventory = mHudModel.GetInventoryForObject(simInfo.mGuid);

					if (inventory != null)
					{
						eventArgs.Result = inventory.CanAddObjectToInventory(sceneMgrWindow.TopDraggedObject);
					}
				}
			}
		}

		private void OnHouseholdSimButtonDragDrop(WindowBase sender, UIDragEventArgs eventArgs)
		{
			if (eventArgs.Data is LiveDragData)
			{
				SceneMgrWindow sceneMgrWindow = UIManager.GetSceneWindow() as SceneMgrWindow;

				SimInfo simInfo = sender.Tag as SimInfo;

				if (sceneMgrWindow != null && simInfo != null)
				{
					IInventory inventory = mHudModel.GetInventoryForObject(simInfo.mGuid);

					if (inventory != null)
					{
						UI.Hud.InventoryPanel.InventoryDragInfo inventoryDragInfo = (eventArgs.Data as LiveDragData).mInventoryDragInfo;

						// A drag from an inventory panel carries drag info: this handler only
						// points that info at the Sim's inventory, appended at the end, and leaves
						// the move itself to the inventory panel. Any other drag has the scene
						// window add its hand-tool objects directly, and reports whether that
						// worked.
						if (inventoryDragInfo != null)
						{
							// send the object to the inventory panel for processing
							inventoryDragInfo.mDragDestinationInventory = inventory;
							inventoryDragInfo.mDragDestinationIndex = -1; // drop at the end
							inventoryDragInfo.mbDragDestinationInsert = false;

							eventArgs.Result = true;
						}
						else
						{
							SceneMgrWindow sceneWindow = UIManager.GetSceneWindow() as SceneMgrWindow;

							eventArgs.Result = sceneWindow.TryAddHandToolObjectsToInventory(inventory);
						}
					}
				}
			}
		}

		/// <summary>
		/// Marks the slot holding objectGuid as selected and refreshes its go-home button and mood.
		/// Every other slot loses selection, highlight and go-home button. All slots get their
		/// remembered follow icon reapplied, and if no slot holds the Sim both strips are rebuilt.
		/// </summary>
		private void OnSimChanged(ObjectGuid objectGuid)
		{
			bool objectIdFound = false;

			// Copies of the struct are enough here, since only the referenced windows are changed.
			foreach (SkewerItem skewerItem in this.mHouseholdItems)
			{
				if (skewerItem.mSimInfo != null && skewerItem.mSimInfo.mGuid == objectGuid)
				{
					skewerItem.mButton.Selected = true;
					skewerItem.mGoButton.Visible = this.mHudModel.ShouldShowGoHomeButtonForSim(skewerItem.mSimInfo.mGuid);
					this.UpdateMoodWindow(skewerItem.mMood, skewerItem.mSimInfo); // we should not be forcing a thumb image update
					skewerItem.mFollowNotification.Visible = skewerItem.mbShouldShowFollowNotify;
					objectIdFound = true;
				}
				else
				{
					skewerItem.mButton.Selected = false;
					skewerItem.mGoButton.Visible = false;
					skewerItem.mButton.Highlighted = false;
					skewerItem.mFollowNotification.Visible = skewerItem.mbShouldShowFollowNotify;
				}
			}
			
			foreach (SkewerItem skewerItem in this.mPetItems)
			{
				if (skewerItem.mSimInfo != null && skewerItem.mSimInfo.mGuid == objectGuid)
				{
					skewerItem.mButton.Selected = true;
					skewerItem.mGoButton.Visible = this.mHudModel.ShouldShowGoHomeButtonForSim(skewerItem.mSimInfo.mGuid);
					this.UpdateMoodWindow(skewerItem.mMood, skewerItem.mSimInfo); // we should not be forcing a thumb image update
					skewerItem.mFollowNotification.Visible = skewerItem.mbShouldShowFollowNotify;
					objectIdFound = true;
				}
				else
				{
					skewerItem.mButton.Selected = false;
					skewerItem.mGoButton.Visible = false;
					skewerItem.mButton.Highlighted = false;
					skewerItem.mFollowNotification.Visible = skewerItem.mbShouldShowFollowNotify;
				}
			}

			if (!objectIdFound)
			{
				PopulateSkewers();
			}
		}

		/// <summary>
		/// Searches household slots, then pet slots, and reloads the found slot's thumbnail with
		/// the current image passed as placeholder.
		/// </summary>
		private void OnSimAppearanceChanged(ObjectGuid objectGuid)
		{
			SkewerItem skewerItem = new SkewerItem();
			bool objectIdFound = false;

			foreach (SkewerItem item in this.mHouseholdItems)
			{
				if (item.mSimInfo != null && item.mSimInfo.mGuid == objectGuid)
				{
					objectIdFound = true;
					skewerItem = item;
					break;
				}
			}

			if (!objectIdFound)
			{
				foreach (SkewerItem item in this.mPetItems)
				{
					if (item.mSimInfo != null && item.mSimInfo.mGuid == objectGuid)
					{
						objectIdFound = true;
						skewerItem = item;
						break;
					}
				}
			}

			if (objectIdFound)
			{
                this.UpdateButton(ref skewerItem, skewerItem.mSimInfo, true, true);
			}
		}

        /// <summary>
        /// If a HS changes age they will be placed in a differnt skewer, 
        /// so we must refresh which skewer gets which sim.
        /// </summary>
        /// <param name="objGuid"></param>
        private void OnSimAgeChanged(ObjectGuid objGuid)
        {
            PopulateSkewers();
        }

        /// <summary>
        /// Only household slots are searched, and the button is refreshed without touching its
        /// thumbnail.
        /// </summary>
        private void OnSimNameChanged(ObjectGuid objGuid)
        {
            SkewerItem skewerItem = new SkewerItem();
            bool objectIdFound = false;

            foreach (SkewerItem item in this.mHouseholdItems)
            {
                if (item.mSimInfo != null && item.mSimInfo.mGuid == objGuid)
                {
                    objectIdFound = true;
                    skewerItem = item;
                    break;
                }
            }

            if (objectIdFound)
            {
                this.UpdateButton(ref skewerItem, skewerItem.mSimInfo, false, true);
            }
        }

		private void OnHouseholdChanged(HouseholdEvent ev, ObjectGuid objectGuid)
		{
			// The populate skewers may want to look at things that have not been
			// hooked up yet. So we wait until after the initialization to begin
			// populating the skewers.
			Simulator.AddObject(new OneShotFunctionTask(PopulateSkewers));
		}

		/// <summary>
		/// Household slots get a new thumbnail on a mood change, while pet slots are refreshed
		/// without one; pets are only checked when no household slot matched.
		/// </summary>
		private void OnMoodChanged(SimInfo info)
		{
			if (UpdateForMoodChange(ref this.mHouseholdItems, info, true))
				return;

			UpdateForMoodChange(ref this.mPetItems, info, false);
		}

		/// <summary>
		/// A mood value change only recolours the mood window, with the household strip searched
		/// first.
		/// </summary>
		private void OnMoodValueChanged(SimInfo info)
		{
			if (UpdateForMoodValueChange(ref this.mHouseholdItems, info))
				return;

			UpdateForMoodValueChange(ref this.mPetItems, info);
		}

		/// <summary>
		/// PushGoHome is called without a Sim argument. The only failure given feedback is too many
		/// interactions, shown as a tooltip at the button's bottom-left corner in screen space.
		/// </summary>
		private void OnGoHome(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			PushInteractionErrorCode result = this.mHudModel.PushGoHome();

			if (result == PushInteractionErrorCode.TooManyInteractions)
			{
				Vector2 position = sender.Area.TopLeft;
				position = new Vector2(position.x, sender.Area.BottomRight.y);
				this.mHudModel.ShowGreyedOutTooltip("Gameplay/Abstracts/GameObject:TooManyInteractions", sender.WindowToScreen(position));
			}
		}

		private void OnGroupButtonMouseUpEvent(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Tag holds the ObjectGuid that UpdateButton stored.
			ObjectGuid simGuid = (ObjectGuid)sender.Tag;
			this.mHudModel.GroupingButtonClicked(simGuid, eventArgs);
		}

        /// <summary>
        /// Walks slot indices once, checking the household slot before the pet slot at each index,
        /// and stops at the first match. A grouping notification hides the date button, while
        /// dating and ensorcel notifications hide the group button. Pet slots react only to follow
        /// notifications.
        /// </summary>
        private void OnUpdateIconNotification(SkewerNotificationType type, ObjectGuid simGuid, bool bShow)
        {
            for (int i = 0; i < kMaxSims; ++i)
            {
                if (mHouseholdItems[i].mSimInfo != null && mHouseholdItems[i].mSimInfo.mGuid == simGuid)
                {
                    switch (type)
                    {
                        case SkewerNotificationType.GroupingNotfication:
                            mHouseholdItems[i].mGroupButton.Visible = bShow;
                            mHouseholdItems[i].mDateButton.Visible = false;
                            return;

                        case SkewerNotificationType.DatingNotification:
                            mHouseholdItems[i].mDateButton.Visible = bShow;
                            mHouseholdItems[i].mGroupButton.Visible = false;
                            return;

                        case SkewerNotificationType.FollowNotification:
                            // Written through the index so the flag persists for OnSimChanged to
                            // reapply later.
                            mHouseholdItems[i].mbShouldShowFollowNotify = bShow;
                            mHouseholdItems[i].mFollowNotification.Visible = bShow;
                            return;

                        case SkewerNotificationType.EnsorcelNotification:
                            mHouseholdItems[i].mEnsorcelButton.Visible = bShow;
                            mHouseholdItems[i].mGroupButton.Visible = false;
                            return;

                        default:
                            return;
                    }
                }
                else if (mPetItems[i].mSimInfo != null && mPetItems[i].mSimInfo.mGuid == simGuid)
                {
                    switch (type)
                    {
                        case SkewerNotificationType.FollowNotification:
                            mPetItems[i].mbShouldShowFollowNotify = bShow;
                            mPetItems[i].mFollowNotification.Visible = bShow;
                            return;

                        default:
                            return;
                    }
                }
            }
        }
        #region Basic Skewer
        private void PopulateSkewers()
		{
			this.PopulateHouseholdSkewer();
			this.PopulatePetSkewer();
		}

		/// <summary>
		/// Update the Household Sim skewer.
		/// </summary>
		private void PopulateHouseholdSkewer()
		{
			this.PopulateSkewer(mHudModel.GetHouseholdHumanSims(),
								this.mHouseholdSkewer,
								ref this.mHouseholdItems,
								kHouseholdSkewerBaseSize,
								kHouseholdSkewerDeltaSize);
		}

		/// <summary>
		/// Update the Pet skewer.
		/// </summary>
		private void PopulatePetSkewer()
		{
			this.PopulateSkewer(mHudModel.GetHouseholdPets(),
								this.mPetsSkewer,
								ref this.mPetItems,
								kPetSkewerBaseSize,
								kPetSkewerDeltaSize);
		}

		/// <summary>
		/// Rebuilds one strip from scratch. Every slot is reset to empty and hidden, unselectable
		/// roommates are removed from the passed list itself, and up to kMaxSims remaining Sims
		/// fill the slots from 0 onward. The strip's top edge then moves to fit the filled slots
		/// with its bottom unchanged, and the strip is shown only when at least one Sim is placed.
		/// </summary>
		private void PopulateSkewer(List<SimInfo> simInfo,
									Window skewer,
									ref SkewerItem[] skewerItems,
									float baseSize,
									float deltaSize)
		{
			// The top offset is measured from this value, which for the household strip is 118 +
			// 60 * 8 = 598.
			float skwerewYPosition = baseSize + deltaSize * kMaxSims;

			for (int i = 0; i < kMaxSims; ++i)
			{
				skewerItems[i].mButton.Tag = null;
				// The tooltip callback is set even on empty slots; CreateSimTooltip reads the Sim
				// from the button's Tag.
				skewerItems[i].mButton.CreateTooltipCallbackFunction = new CreateTooltipCallback(this.CreateSimTooltip);
				skewerItems[i].mSimInfo = null;
				skewerItems[i].mContainer.Visible = false;
				skewerItems[i].mbShouldShowFollowNotify = false;
				// These null checks matter for pet slots, which have no group or date button.
				if (skewerItems[i].mFollowNotification != null)
				{
					skewerItems[i].mFollowNotification.Visible = false;
				}
				if (skewerItems[i].mGroupButton != null)
				{
					skewerItems[i].mGroupButton.Visible = false;
				}
				if (skewerItems[i].mDateButton != null)
				{
					skewerItems[i].mDateButton.Visible = false;
				}
				if (skewerItems[i].mGoButton != null)
				{
					skewerItems[i].mGoButton.Visible = false;
				}				
			}

			//Never Show Roommates on the skewer
			for (int i = 0; i < simInfo.Count; )
			{
				// The index only advances when nothing was removed, so adjacent roommates are all
				// dropped.
				if (simInfo[i].mIsUnselectableRoommate)
				{
					simInfo.RemoveAt(i);
				}
				else
				{
					++i;
				}
			}

			skewer.Visible = false;

			if (simInfo != null)
			{
				int count = simInfo.Count;
				if (count > 0)
				{
					// Sims beyond the eighth get no slot.
					if (count > kMaxSims)
					{
						count = (int)kMaxSims;
					}

					float y = baseSize;

					for (int i = 0; i < count; ++i)
					{
						skewerItems[i].mButton.Tag = simInfo[i];
						skewerItems[i].mSimInfo = simInfo[i];
						// A filled slot gets a fresh thumbnail, with the cache's placeholder image
						// shown until it arrives.
						this.UpdateButton(ref skewerItems[i], simInfo[i], true, false);
						this.UpdateMoodWindow(skewerItems[i].mMood, simInfo[i]);
						y += deltaSize;
					}

					// Skewer follows the windows around...
					Rect rect = skewer.Area;
					// With three household Sims, y = 118 + 3 * 60 = 298 and the top becomes 598 -
					// 298 = 300; with eight Sims the top is 0. The bottom edge stays fixed, so the
					// strip grows upward as Sims are added.
					rect.Set(rect.TopLeft.x, skwerewYPosition - y, rect.BottomRight.x, rect.BottomRight.y);
					skewer.Area = rect;
					skewer.Visible = true;
				}
			}

			SimDisplay.CheckJobTrackerSkewerDisplacement();
		}

		/// <summary>
		/// When EP9 is installed, the tooltip also shows the Sim's influence: the three counts
		/// start at -1 and the model fills them in before the influential tooltip is built.
		/// Otherwise the celebrity tooltip is used, and both kinds get offsets -5 and -10.
		/// </summary>
		private Tooltip CreateSimTooltip(Vector2 mousePos, WindowBase parent,ref Vector2 tooltipPosition)
		{
			SimInfo simInfo = parent.Tag as SimInfo;
			float offsetX = -5;
			float offsetY = -10;
			if(GameUtils.IsInstalled(ProductVersion.EP9))
			{
				int motives = -1;
				int traits = -1;
				int favorites = -1;
				mHudModel.GetCurrentSimInfluence(simInfo, ref motives, ref traits, ref favorites);
				return InfluentialCelebrityTooltip.CreateTooltipWithOffset(parent, ref tooltipPosition, simInfo, motives, traits, favorites, offsetX, offsetY);
			}
			else
			{
				return CelebrityTooltip.CreateTooltipWithOffset(parent, ref tooltipPosition, simInfo, offsetX, offsetY);
			}
		}

		/// <summary>
		/// Refreshes one slot for info. With bUpdateThumbnail set, the portrait is requested by
		/// object ID for an instantiated Sim, or by description ID for one that is in the household
		/// but not instantiated. The current image or the cache's placeholder is shown meanwhile,
		/// the result is cached, and a Sim with neither ID keeps its old portrait. Visibility,
		/// selection, Tag and the go-home, follow, group and date icons are always reset from the
		/// model.
		/// </summary>
		private void UpdateButton(ref SkewerItem item,
								  SimInfo info,
								  bool bUpdateThumbnail,
								  bool bUseCurrentThumbAsPlaceholder)
		{
			if (bUpdateThumbnail)
			{
				ImageDrawable imageDrawable = item.mThumb.Drawable as ImageDrawable;
				if (imageDrawable != null)
				{
					if (info.mGuid != ObjectGuid.InvalidObjectGuid)
					{
						ThumbnailKey key = this.mHudModel.GetThumbnailForGameObject(info.mGuid, ThumbnailSize.Small, (int)info.mMood);

						if (bUseCurrentThumbAsPlaceholder)
						{
							imageDrawable.Image = UIManager.GetThumbnailImage(key, imageDrawable.Image);
						}
						else
						{
							UIImage placeholder = mHudModel.SimImageCache().GetPlaceholderImageForSimSkewer(info.mGuid);
							imageDrawable.Image = UIManager.GetThumbnailImage(key, placeholder);
						}

						item.mThumb.Invalidate();
						mHudModel.SimImageCache().CacheSkewerImageForSim(info.mGuid, imageDrawable.Image);
					}
					else if (info.UninstantiatedButInHousehold)
					{
						ThumbnailKey key = this.mHudModel.GetThumbnailForSimDescriptionId(info.UninstantiatedSimDescriptionId, ThumbnailSize.Small, (int)info.mMood);

						if (bUseCurrentThumbAsPlaceholder)
						{
							imageDrawable.Image = UIManager.GetThumbnailImage(key, imageDrawable.Image);
						}
						else
						{
							UIImage placeholder = mHudModel.SimImageCache().GetPlaceholderImageForSimSkewer(info.mGuid);
							imageDrawable.Image = UIManager.GetThumbnailImage(key, placeholder);
						}

						item.mThumb.Invalidate();
						mHudModel.SimImageCache().CacheSkewerImageForSim(info.mGuid, imageDrawable.Image);
					}
				}
			}

			item.mContainer.Visible = true;
			item.mButton.Selected = info.mIsCurrent;
			item.mButton.Tag = info;

			if (item.mGoButton != null)
			{
				item.mGoButton.Visible = this.mHudModel.ShouldShowGoHomeButtonForSim(info.mGuid);
				item.mGoButton.TooltipText = this.mHudModel.GoHomeButtonTooltip;
			}
			if (item.mFollowNotification != null)
			{
				item.mFollowNotification.Visible = this.mHudModel.ShouldShowFollowNotificationForSim(info.mGuid);
			}
			if (item.mGroupButton != null)
			{
				item.mGroupButton.Visible = this.mHudModel.ShouldShowGroupButton(info.mGuid);
				item.mGroupButton.Tag = info.mGuid;
			}
			if (item.mDateButton != null)
			{
				item.mDateButton.Visible = this.mHudModel.ShouldShowDateButton(info.mGuid);
				item.mDateButton.Tag = info.mGuid;
			}
		}

		/// <summary>
		/// Tints the mood window with the Sim's single mood colour. The robot backdrop, found
		/// through the slot container, is shown only for an EP11 bot whose robot mood is not
		/// enabled.
		/// </summary>
		private void UpdateMoodWindow(Window window, SimInfo info)
		{
			// Since we are hosting the SceneMgrWindow in the room designer we need to check
			// to see if it is available before setting things when the skewer changes...
			if (SimDisplay.Instance != null)
			{
				window.ShadeColor = info.mMoodSingleColor;
			}

			//Show Me as a Robot?
			Window robotBackground = window.Parent.GetChildByID((uint)ControlIDs.SkewerRobotBackground, true) as Window;
			if (robotBackground != null)
			{
				if (info.mIsEP11Bot
					&& !Responder.Instance.HudModel.IsRobotMoodEnabled(info.mGuid)
					)
				{
					robotBackground.Visible = true;
				}
				else
				{
					robotBackground.Visible = false;
				}
			}

			window.Invalidate();
		}

		/// <summary>
		/// Refreshes the button of the slot holding simInfo and reports whether one was found,
		/// which callers use to skip the pet strip; a null simInfo finds nothing.
		/// </summary>
		private bool UpdateForMoodChange(ref SkewerItem[] skewerItems,
										 SimInfo simInfo,
										 bool bUpdateThumbnails)
		{
			if (simInfo != null)
			{
				for (int i = 0; i < kMaxSims; ++i)
				{
					if (skewerItems[i].mSimInfo == simInfo)
					{
						this.UpdateButton(ref skewerItems[i], simInfo, bUpdateThumbnails, true);
						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Does the same search as UpdateForMoodChange, but only recolours the mood window.
		/// </summary>
		private bool UpdateForMoodValueChange(ref SkewerItem[] skewerItems,
											  SimInfo simInfo)
		{
			foreach (SkewerItem skewerItem in skewerItems)
			{
				if (skewerItem.mSimInfo == simInfo)
				{
					this.UpdateMoodWindow(skewerItem.mMood, simInfo);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Deselects every button in the array except the given one.
		/// </summary>
		private void UpdateButtonMutex(Button button, ref SkewerItem[] skewerItems)
		{
			foreach (SkewerItem skewerItem in skewerItems)
			{
				if (skewerItem.mButton != button)
				{
					skewerItem.mButton.Selected = false;
				}
			}
		}

		#endregion
    }
}
