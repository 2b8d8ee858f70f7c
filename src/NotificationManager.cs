/*
 * Keeps a single panel that sorts notifications into per-category lists, each with a tab button
 * and a glow window. mCurrentCategory and mCurrentNotification pick the one notification on
 * display; the arrow buttons page within the category, and UpdatePageInfo shows the page number
 * and count. An Add while the panel is closed schedules a short delay task whose Show picks a
 * glowing tab, shows its newest notification, slides the panel open and starts a timeout task that
 * closes it again. Hovering cancels the timeout, moving back over the scene restarts it, and
 * typing inside a notification holds it off. Load must run before Instance is non-null, and Unload
 * disposes everything.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;

namespace Sims3.UI
{
    public class NotificationManager : IDisposable
    {
		[Tunable]
		[TunableComment("time to delay before showing to handle multiple TNS adds within same time window")]
		static float kShowDelay = 0.5f;

		/// <summary>
		/// Window backgrounds
		/// </summary>
		public enum Backgrounds : int
        {
			SpeechConnector			= 2,
			SystemConnector			= 3,
			LessonBackground		= 6,
			BaseBackground			= 7,
			CelebrityBackground		= 8,
			PassportBackground		= 10,
			ConnectedHome			= 11,
			NewPost					= 12,
			FeatureStoreItem		= 13,
			StoreTopSellers			= 14,
        }
		
		/// <summary>
		/// Forgreground images
		/// </summary>
		public enum Foregrounds : int
		{
			TwoThumb				= 4,
			OneThumb				= 5,
			LessonForeground		= 6,
		};
		
        /// <summary>
        /// Values 0 to 2 line up with the three consecutive tab IDs the constructor's loop reaches
        /// from InformationTab. Only Information, Lessons, Chatty, Connected and Store get a list,
        /// a tab and a glow, so callers should pass only those.
        /// </summary>
        public enum TNSCategory
        {
			Information,
			Lessons,
			Chatty,
			Connected,
			Challenge,
			Store,
			Unknown,
        };

        /// <summary>
        /// Layout Control IDs
        /// </summary>
        private enum ControlIds
        {
            LeftButton                  = 0x994F900,
            PageText                    = 0x994F901,
            RightButton                 = 0x994F902,
            /// <summary>
            /// InformationTab, LessonTab and ChattyTab must stay consecutive, because the
            /// constructor reaches them as InformationTab + i.
            /// </summary>
            InformationTab              = 0x994F903,
            LessonTab                   = 0x994F904,
            ChattyTab                   = 0x994F905,
            ToggleTab                   = 0x994F906,
            MaxText                     = 0x994F907,
            TextGlow                    = 0x994F908,
            TabGlow                     = 0x994F909,
            Background                  = 0x994F90A,
            SlideWindow                 = 0x994F90B,
            HoverBackground             = 0x994F90C,
			ConnectedTab				= 0x994F90D,
			StoreTab					= 0x994F90E,
        }

        /// <summary>
        /// Set by Load and cleared by Unload; Instance returns it as is, so it is null before Load.
        /// </summary>
        private static NotificationManager sNotificationManager = null;

        /// <summary>
        /// Filled only through AddNewPostNotification. Remove takes a notification out of both this
        /// list and its category list.
        /// </summary>
        private List<Notification> mNewPostNotifications;
        private Dictionary<TNSCategory, List<Notification>> mNotifications;
		private Dictionary<TNSCategory, Button> mTabs = null;
		private Dictionary<TNSCategory, WindowBase> mTabGlows = null;
        private Layout mLayout = null;
        private WindowBase mBackgroundBase = null;
        /// <summary>
        /// -1 means nothing is on display; otherwise it indexes mNotifications[mCurrentCategory].
        /// </summary>
        private int mCurrentNotification = -1;
        private TNSCategory mCurrentCategory = TNSCategory.Information;
        private Button mLeftButton = null;
        private Button mRightButton = null;
        private Button mToggleButton = null;
        private Text mPageText = null;
        private Text mMaxText = null;
        private WindowBase mMaxTextGlow = null;
        private WindowBase mBackground = null;
        private GlideEffect mGlideEffect = null;
        /// <summary>
        /// Whether the panel is slid open. This can differ from holder visibility, and it is set by
        /// the Visible setter, toggle clicks, HideMesssages and Close.
        /// </summary>
        private bool mOpen = false;
        /// <summary>
        /// True after OnMouseOn swaps the hover handlers for the scene's OnMouseOff handler.
        /// StartTimeoutTask with true swaps them back and clears it.
        /// </summary>
        private bool mHovering = false;
        /// <summary>
        /// Tracks whether a notification's text box holds text, so only transitions between empty
        /// and non-empty touch the timeout.
        /// </summary>
        private bool mKeystrokesInTNS = false;
		/// <summary>
		/// When set, the Visible setter can show the holder but never slides the panel open.
		/// </summary>
		private bool mSuppress = false;
		/// <summary>
		/// Pending one-shot tasks. Each is cancelled through its Remove method, which also nulls
		/// the field so the next call does nothing.
		/// </summary>
		private Task mShowDelayTask = null;
		private Task mTimeoutTask = null;

        private NotificationManager()
        {
            mNewPostNotifications = new List<Notification>();
            mNotifications = new Dictionary<TNSCategory, List<Notification>>();
            mNotifications.Add(TNSCategory.Information, new List<Notification>());
			mNotifications.Add(TNSCategory.Lessons, new List<Notification>());
			mNotifications.Add(TNSCategory.Chatty, new List<Notification>());
			mNotifications.Add(TNSCategory.Connected, new List<Notification>());
			mNotifications.Add(TNSCategory.Store, new List<Notification>());

            // Make the Notification Holder window.
            ResourceKey globalKey = ResourceKey.CreateUILayoutKey("NotificationManager", 0);
            // Everything below needs the layout; without it no buttons, tabs, glows or glide
            // effect are set up.
            mLayout = UIManager.LoadLayoutAndAddToWindow(globalKey, UICategory.Tutorial);

            if (mLayout != null)
            {
                WindowBase holder = NotificationHolder;

				mBackgroundBase = mLayout.GetWindowByExportID((int)Backgrounds.BaseBackground);
                mBackground = mBackgroundBase.GetChildByID((uint)ControlIds.Background, true);

                mLeftButton = mBackgroundBase.GetChildByID((uint)ControlIds.LeftButton, true) as Button;
                mLeftButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnLeftClick);
                mRightButton = mBackgroundBase.GetChildByID((uint)ControlIds.RightButton, true) as Button;
                mRightButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRightClick);
                
                mPageText = mBackgroundBase.GetChildByID((uint)ControlIds.PageText, true) as Text;
                mMaxText = mBackgroundBase.GetChildByID((uint)ControlIds.MaxText, true) as Text;
                mMaxTextGlow = mBackgroundBase.GetChildByID((uint)ControlIds.TextGlow, true);
                SetGlow(mMaxTextGlow, false);

				// Start at no valid notification.
				mCurrentNotification = -1;

                // The glide effect is taken from the SlideWindow child when there is one,
                // otherwise from the holder itself. The first GlideEffect in its effect list is
                // used.
                WindowBase VertTransitionWindow = holder.GetChildByID((uint)ControlIds.SlideWindow, false);
                if (VertTransitionWindow == null)
                    VertTransitionWindow = (WindowBase)holder;

                foreach (EffectBase effect in VertTransitionWindow.EffectList)
                {
                    mGlideEffect = effect as GlideEffect;
                    if (mGlideEffect != null)
                        break;
                }

                mToggleButton = holder.GetChildByID((uint)ControlIds.ToggleTab, true) as Button;
                mToggleButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnToggleClick);

                // The panel starts closed: the holder is hidden, the glide plays shut, and mOpen
                // and the toggle button are cleared.
                Visible = false;

                mTabs = new Dictionary<TNSCategory, Button>();
                mTabGlows = new Dictionary<TNSCategory, WindowBase>();
                UInt32 i;
                Button tab;

                // With i at 0, 1 and 2 the IDs are InformationTab, LessonTab and ChattyTab, and
                // the categories are Information, Lessons and Chatty. Each tab's Tag carries its
                // category for OnCategorySelect, and each glow starts hidden.
                for (i = 0; i < 3; i++)
                {
                    tab = mBackgroundBase.GetChildByID((UInt32)ControlIds.InformationTab + i, true) as Button;

                    mTabs.Add((TNSCategory)i, tab);
                    tab.Tag = (TNSCategory)i;
                    tab.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCategorySelect);

                    WindowBase glow = tab.GetChildByID((UInt32)ControlIds.TabGlow, true);
                    SetGlow(glow, false);
                    mTabGlows.Add((TNSCategory)i, glow);
                }

				// The Connected and Store tabs have IDs outside that run, so they are wired one at
				// a time in the same way.
				tab = mBackgroundBase.GetChildByID((UInt32)ControlIds.ConnectedTab, true) as Button;
				mTabs.Add(TNSCategory.Connected, tab);
				tab.Tag = TNSCategory.Connected;
				tab.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCategorySelect);

                WindowBase tabGlow = tab.GetChildByID((UInt32)ControlIds.TabGlow, true);
                SetGlow(tabGlow, false);
                mTabGlows.Add(TNSCategory.Connected, tabGlow);

				tab = mBackgroundBase.GetChildByID((UInt32)ControlIds.StoreTab, true) as Button;
				mTabs.Add(TNSCategory.Store, tab);
				tab.Tag = TNSCategory.Store;
				tab.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCategorySelect);

				tabGlow = tab.GetChildByID((UInt32)ControlIds.TabGlow, true);
				SetGlow(tabGlow, false);
				mTabGlows.Add(TNSCategory.Store, tabGlow);
            }

			// Allow command line override to hide TNS without having to punch through hole in layout
			string hideTNS = CommandLine.FindSwitch("hideTNS");
			// Any value other than the exact string false sets mSuppress; a null result leaves it
			// false.
			if (hideTNS != null)
			{
				mSuppress = (hideTNS != "false");
			}
        }

        public static void Load()
        {
            // Calling this again does nothing while an instance exists.
            if (sNotificationManager == null)
                sNotificationManager = new NotificationManager();
        }

        public static void Unload()
        {
            // Disposes the instance, which shuts down the layout, and clears it so a later Load
            // builds a fresh one.
            if (sNotificationManager != null)
            {
                sNotificationManager.Dispose();
                sNotificationManager = null;
            }
        }

        public static NotificationManager Instance
        {
            get { return sNotificationManager; }
        }

        /// <summary>
        /// Typing has occurred
        /// </summary>
        public void SetKeyboardTypingOccurred()
        {
            // Only the first keystroke after empty text cancels the timeout, so the panel stays
            // open while the user types.
            if (!mKeystrokesInTNS)
				RemoveTimeoutTask();

            mKeystrokesInTNS = true;
		}

		/// <summary>
		/// Text box edit has go no text
		/// </summary>
		public void SetKeyboardTextRemoved()
		{
			// The timeout restarts, with hover handlers, only when text was present before.
			if (mKeystrokesInTNS)
				StartTimeoutTask(true);

			mKeystrokesInTNS = false;
		}
        /// <summary>
        /// Size of notification manager.
        /// </summary>
        /// <param name="area"></param>
        public void SetSize(Rect area)
        {
            mBackgroundBase.Area = area;
        }

        /// <summary>
        /// Adds a notification to the TNS window.
        /// </summary>
        /// <param name="notification"></param>
		public void Add(Notification notification, TNSCategory category)
        {
			// A rejected notification is disposed here, so the caller must not use it afterwards.
			if (!ShouldAddNotification(notification, category))
			{
				notification.Dispose();
				return;
			}

			// The tab glows even when its notification is not on display; Show uses these glows to
			// choose which tab to open.
			WindowBase tabGlow = mTabGlows[category];
			SetGlow(tabGlow, true);

            mNotifications[category].Add(notification);
			mTabs[category].Enabled = true;

			// An empty current category gives way to the new one. With Information current and
			// empty, adding to Chatty makes Chatty current.
			if (mNotifications[mCurrentCategory].Count == 0)
				mCurrentCategory = category;

            // On a closed panel a delay task will run Show. On an open panel the new notification
            // goes to the end without being shown, and the max-count glow points the user to it.
            // The tab glow goes off at once unless a Show is already pending, because Show turns
            // it off itself.
            if (category == mCurrentCategory)
            {
				if (!mOpen)
					AddShowDelayTask();
				else 
				{
					if (null == mShowDelayTask)
						SetGlow(tabGlow, false);
					
					SetGlow(mMaxTextGlow, true);
					UpdatePageInfo();
				}
            }
			else if (!mOpen) // mCurrentNotification has no messages in it.
					AddShowDelayTask();
        }

        public void AddNewPostNotification(Notification notification)
        {
            mNewPostNotifications.Add(notification);
        }

        /// <summary>
        /// Removes a notification from the TNS window.
        /// </summary>
        /// <param name="notification"></param>
        public void Remove(Notification notification)
        {
			// search thru all categories for the notification
            foreach(KeyValuePair<TNSCategory, List<Notification>> kvPair in mNotifications) 
			{
				List<Notification> categoryNotifications = kvPair.Value;

				// Every category is searched. The displayed index is adjusted only when the
				// notification was in the current category.
				int index = categoryNotifications.IndexOf(notification);
				if (index >= 0)
				{
					categoryNotifications.Remove(notification);

                    mNewPostNotifications.Remove(notification);
                    
					// if there are no messages in this category, disable the tab
					if (categoryNotifications.Count == 0)
					{
						mTabs[kvPair.Key].Enabled = false;
                        mTabs[kvPair.Key].Selected = false;
					}

					if (kvPair.Key == mCurrentCategory)
					{
						notification.Hide();

						if (index <= mCurrentNotification)
						{
							// Count is already one lower here. If an earlier item went, the
							// displayed one slid down a slot, so the index drops. If the displayed
							// last item went, step back and show the new last one: with three
							// items showing index 2, removing it shows index 1, and removing a
							// sole item leaves -1. If the displayed item went from the front or
							// middle, the index stays and the item that slid into it is shown:
							// showing index 0 of three, removing it shows the old index 1.
							if ((index < mCurrentNotification) || ((index == categoryNotifications.Count) && (index == mCurrentNotification)))
							{
								if (index == mCurrentNotification && mCurrentNotification > 0)
									categoryNotifications[mCurrentNotification - 1].Show();

								mCurrentNotification--;
							}
							else
							{
								if (mCurrentNotification >= 0)
									categoryNotifications[mCurrentNotification].Show();
							}
						}

						UpdatePageInfo();
					}

				}
			}


			// if all categories are empty, we're done
			if (!mTabs[mCurrentCategory].Enabled) 
			{
				// A disabled current tab means the current category is empty. The first enabled
				// tab the dictionary yields becomes current, with its newest notification shown;
				// with no enabled tab the holder is hidden.
				bool found = false;
				// otherwise, we need to manually switch to one that has messages
				foreach (KeyValuePair<TNSCategory, Button> kvPair in mTabs) 
				{
					if (kvPair.Value.Enabled)
					{
						kvPair.Value.Selected = true;
						mCurrentCategory = kvPair.Key;

						mCurrentNotification = mNotifications[mCurrentCategory].Count - 1;
						mNotifications[mCurrentCategory][mCurrentNotification].Show();
						UpdatePageInfo();

						found = true;
						break;
					}
				}

				if (!found)
				{
					Visible = false;
				}
			}

			// Removed again here so that a notification found in no category still leaves the
			// new-post list, which lets ClearAllNewPostNotifications finish its loop. Remove owns
			// the notification and disposes it.
			mNewPostNotifications.Remove(notification);
			notification.Dispose();
        }

        public void ClearHover(Notification saveNotification)
        {
        }

        /// <summary>
        /// The holder of the notification manager.
        /// </summary>
        public WindowBase NotificationHolder
        {
            get
            {
                // The holder is export ID 1 in the layout; without a layout it is null.
                if (mLayout != null)
                    return mLayout.GetWindowByExportID(1);

                return null;
            }
        }

        /// <summary>
        /// Foreground window specified by enum.
        /// </summary>
        /// <param name="foreground"></param>
        /// <returns></returns>
        public WindowBase GetForeground(Foregrounds foreground)
        {
            if (mLayout != null)
                return mLayout.GetWindowByExportID((int)foreground);

            return null;
        }

        /// <summary>
        /// Background window specified by enum.
        /// </summary>
        /// <param name="background"></param>
        /// <returns></returns>
        public WindowBase GetBackground(Backgrounds background)
        {
            if (mLayout != null)
                return mLayout.GetWindowByExportID((int)background);

            return null;
        }

        /// <summary>
        /// Visible accessor
        /// </summary>
        public bool Visible
        {
            get
            {
                WindowBase holder = NotificationHolder;
                return holder != null && NotificationHolder.Visible;
            }
            set
            {
                // The holder takes the raw value, while the glide, mOpen and the toggle take it
                // ANDed with !mSuppress. With mSuppress set, Visible = true shows the holder but
                // leaves the panel shut and mOpen false. The getter reads only holder visibility.
                WindowBase holder = NotificationHolder;
                if (holder != null)
                {
                    NotificationHolder.Visible = value;

					value &= !mSuppress;
					mGlideEffect.TriggerEffect((value));
					mOpen = value;
					mToggleButton.Selected = value;
                }
            }
        }

        /// <summary>
        /// Removes all notifications, whether they were ever seen or not.
        /// </summary>
        public void ClearAll()
        {
            // reset pagination counter for current category 
			if (mNotifications[mCurrentCategory].Count > mCurrentNotification && mCurrentNotification >= 0)
				mNotifications[mCurrentCategory][mCurrentNotification].Hide();

            // The panel closes and both tasks are cancelled before any disposal, so neither task
            // runs after the lists are emptied.
            Visible = false;
			RemoveTimeoutTask();
			RemoveShowDelayTask();
            
			// eliminate all notifications
			foreach (KeyValuePair<TNSCategory, List<Notification>> kvPair in mNotifications) 
			{
				List<Notification> categoryNotifications = kvPair.Value;
				// Notifications are disposed directly rather than through Remove, so no tab
				// switching or re-showing happens along the way.
				while (categoryNotifications.Count > 0)
				{
					Notification n = categoryNotifications[0];
					categoryNotifications.Remove(n);
					n.Dispose();
				}

				categoryNotifications.Clear();
			}
        }

        /// <summary>
        /// Removes all notifications in the given category
        /// </summary>
        public void ClearAllInCategory(TNSCategory category)
        {
            // The displayed notification is hidden and the index reset only when the cleared
            // category is the current one.
            if (mCurrentCategory == category && mCurrentNotification >= 0 && mNotifications[mCurrentCategory].Count > mCurrentNotification)
            {
                mNotifications[mCurrentCategory][mCurrentNotification].Hide();

                // reset pagination counter for current 
                mCurrentNotification = -1;
            }

            SetGlow(mTabGlows[category], false);

			// eliminate all notifications
			List<Notification> categoryNotifications = mNotifications[category];
			while (categoryNotifications.Count > 0)
			{
				Notification n = categoryNotifications[0];
				categoryNotifications.Remove(n);
				n.Dispose();
			}

			categoryNotifications.Clear();

			mTabs[category].Enabled = false;
			mTabs[category].Selected = false;
						
			UpdatePageInfo();

			if (!mTabs[mCurrentCategory].Enabled) 
			{
				// Same fallback as in Remove: the first enabled tab becomes current with its
				// newest notification shown, or the holder is hidden when there is none.
				bool found = false;
				// otherwise, we need to manually switch to one that has messages
				foreach (KeyValuePair<TNSCategory, Button> kvPair in mTabs) 
				{
					if (kvPair.Value.Enabled)
					{
						kvPair.Value.Selected = true;
						mCurrentCategory = kvPair.Key;

						mCurrentNotification = mNotifications[mCurrentCategory].Count - 1;
						mNotifications[mCurrentCategory][mCurrentNotification].Show();
						UpdatePageInfo();

						found = true;
						break;
					}
				}

				if (!found)
				{
					Visible = false;
				}
			}            
        }


		/// <summary>
		/// Remove all new post notification.
		/// </summary>
		public void ClearAllNewPostNotifications()
        {
            // Each Remove call takes the head out of this list, so the loop ends even for
            // notifications that sit in no category.
            while (mNewPostNotifications.Count > 0)
            {
                Notification n = mNewPostNotifications[0];
                Remove(n);
            }
        }

        #region Events
        /// <summary>
        /// Toggle tab click
        /// </summary>
        private void OnToggleClick(WindowBase sender, UIButtonClickEventArgs args)
        {
			// The button's new selected state drives the panel. Opening starts the timeout with
			// hover handlers, and closing cancels it.
			mGlideEffect.TriggerEffect(args.ButtonSelected);
			mOpen = args.ButtonSelected;

            ResetGlows();

			if (mOpen)
				StartTimeoutTask(true);
			else
				RemoveTimeoutTask();
        }

        /// <summary>
        /// An Ugly Hack that allows the Simulator to disappear the TNS if 
        /// a new pop-up menu is about to be displayed
        /// </summary>
        public void HideMesssages()
        {
            // Closes the panel like Close, and also cancels the timeout; holder visibility stays
            // as it is.
            mToggleButton.Selected = false;
            mGlideEffect.TriggerEffect(false);
            mOpen = false;
            ResetGlows();
            RemoveTimeoutTask();
		}

		/// <summary>
		/// Category tab selected
		/// </summary>
		private void OnCategorySelect(WindowBase sender, UIButtonClickEventArgs args)
        {
            // The category comes from the Tag the constructor set on each tab.
            TNSCategory category = (TNSCategory)sender.Tag;
			if (category == mCurrentCategory)
				return;

			// Switching hides the displayed notification and shows the newest in the chosen
			// category.
			if (mNotifications[category].Count > 0) 
			{
				if (mCurrentNotification >= 0)
					mNotifications[mCurrentCategory][mCurrentNotification].Hide();

				mCurrentCategory = category;
				mCurrentNotification = mNotifications[mCurrentCategory].Count - 1;
				mNotifications[mCurrentCategory][mCurrentNotification].Show();

				SetGlow(mTabGlows[mCurrentCategory], false);
				UpdatePageInfo();
			}
			else  // no messages, disable select
			{
				// An empty category cannot be selected: its tab is deselected and the current tab
				// is selected again.
				mTabs[category].Selected = false;
				mTabs[mCurrentCategory].Selected = true;
			}
        }

        /// <summary>
        /// Left arrow clicked
        /// </summary>
        private void OnLeftClick(WindowBase sender, UIButtonClickEventArgs args)
        {
			if (mCurrentNotification > 0)
			{
				// The post-decrement hides the current item before stepping back. With index 2 it
				// hides item 2 and shows item 1.
				mNotifications[mCurrentCategory][mCurrentNotification--].Hide();
				mNotifications[mCurrentCategory][mCurrentNotification].Show();
				UpdatePageInfo();
			}
			args.Handled = true;
        }

        /// <summary>
        /// Right arrow clicked
        /// </summary>
        private void OnRightClick(WindowBase sender, UIButtonClickEventArgs args)
        {
			// Nothing happens on the last page or when nothing is on display. With three items at
			// index 0, it hides item 0 and shows item 1.
			if (mCurrentNotification < mNotifications[mCurrentCategory].Count - 1 && mCurrentNotification >= 0)
			{
				mNotifications[mCurrentCategory][mCurrentNotification++].Hide();
				mNotifications[mCurrentCategory][mCurrentNotification].Show();
				UpdatePageInfo();
			}
			args.Handled = true;
        }

        /// <summary>
        /// The mouse is hovering over the TNS window.
        /// </summary>
        private void OnMouseOn(WindowBase sender, UIMouseEventArgs args)
        {
			// Hovering cancels the auto-close and opens a closed panel.
			RemoveTimeoutTask();

			if (!mOpen)
				Visible = true;

            if (!mHovering)
            {
                // On the first move only, the hover handlers are swapped for an OnMouseOff handler
                // on the scene window, so moving back over the scene restarts the timeout.
                // Removing before adding keeps a single copy.
                mBackground.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
				foreach (KeyValuePair<TNSCategory, Button> kvPair in mTabs) 
					kvPair.Value.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
                
                foreach (Backgrounds background in Enum.GetValues(typeof(Backgrounds)))
                {
                    WindowBase hoverBackground = GetBackground(background).GetChildByID((uint)ControlIds.HoverBackground, true);
                    if (hoverBackground != null)
                        hoverBackground.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
                }

                SceneMgrWindow Scene = UIManager.GetSceneWindow();
                Scene.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnMouseOff);
                Scene.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnMouseOff);

                mHovering = true;
            }
        }

        /// <summary>
        /// The mouse is hovering away from the TNS window.
        /// </summary>
        private void OnMouseOff(WindowBase sender, UIMouseEventArgs args)
        {
			// When hovering, this re-arms the hover handlers, removes itself from the scene and
			// clears mHovering, so the swap back happens once. When nothing is on display
			// StartTimeoutTask does nothing, and this handler stays attached.
			StartTimeoutTask(mHovering);
        }

        /// <summary>
        /// Sets a glow effect for a window.
        /// </summary>
        /// <param name="win"></param>
        /// <param name="visible"></param>
        private void SetGlow(WindowBase win, bool visible)
        {
            // Both the window and its first child, when there is one, take the same visibility.
            win.Visible = visible;
            WindowBase glow = win.GetChildByIndex(0);
            if (glow != null)
                glow.Visible = visible;
        }

        /// <summary>
        /// Show the TNS window.
        /// </summary>
        private void Show()
        {
            //mCurrentCategory decides what category tab to open to first.
            //It checks to see if this category tab has a glow on it.
            //If it doesn't, it looks down the list of tabs to see if any of
            //them have a glow. If it does, that is the first tab the TNS
            //opens to.

			if (mNotifications[mCurrentCategory].Count > mCurrentNotification && mCurrentNotification >= 0)
				mNotifications[mCurrentCategory][mCurrentNotification].Hide();

			// The current category wins if its tab glows; otherwise the first glowing tab in the
			// order Information, Lessons, Chatty, Connected is chosen. Store is not checked, so a
			// glowing Store tab is opened only when Store is already current.
			if (mTabGlows[mCurrentCategory].Visible == true)
				SetGlow(mTabGlows[mCurrentCategory], false);
			else if (mTabGlows[TNSCategory.Information].Visible == true)
			{
				mCurrentCategory = TNSCategory.Information;
				SetGlow(mTabGlows[TNSCategory.Information], false);
			}
			else if (mTabGlows[TNSCategory.Lessons].Visible == true)
			{
				mCurrentCategory = TNSCategory.Lessons;
                SetGlow(mTabGlows[TNSCategory.Lessons], false);
			}
            else if (mTabGlows[TNSCategory.Chatty].Visible == true)
            {
				mCurrentCategory = TNSCategory.Chatty;
                SetGlow(mTabGlows[TNSCategory.Chatty], false);
            }
			else if (mTabGlows[TNSCategory.Connected].Visible == true)
			{
                mCurrentCategory = TNSCategory.Connected;
                SetGlow(mTabGlows[TNSCategory.Connected], false);
			}            

			foreach (KeyValuePair<TNSCategory, Button> kvPair in mTabs) 
			{
				kvPair.Value.Selected = false;
			}
			mTabs[mCurrentCategory].Selected = true;

			// This runs from the delay task, and dropping the reference here ends the pending
			// state that Add checks. The chosen category must hold at least one notification,
			// because its newest, at Count - 1, is shown.
			RemoveShowDelayTask();
			mCurrentNotification = mNotifications[mCurrentCategory].Count - 1;
			mNotifications[mCurrentCategory][mCurrentNotification].Show();
			UpdatePageInfo();
			StartTimeoutTask(true);
			Visible = true;
        }

		/// <summary>
		/// Starts the tns auto close timeout task
		/// adds event callbacks to events to trigger the TNS to auto-open
		/// </summary>
		/// <param name="addHoverEvents">If true, the task will open the TNS on mouse over other UI elements.</param>
		private void StartTimeoutTask(bool addHoverEvents)
		{
			// current notification has valid timeout?
			if (mNotifications[mCurrentCategory].Count > mCurrentNotification && mCurrentNotification >= 0)
			{
				// The timeout is taken from the displayed notification. A timeout of zero or less
				// leaves any earlier timeout task in place.
				Notification notice = mNotifications[mCurrentCategory][mCurrentNotification];
				if (notice.Timeout > 0)
				{
					RemoveTimeoutTask();
					mTimeoutTask = new OneShotFunctionTask(new Function(Close), StopWatch.TickStyles.Simulation, notice.Timeout, true, true);
					Simulator.AddObject(mTimeoutTask);
				}
				
				// auto-open?
				if (addHoverEvents)
				{
					// Removing each handler before adding it keeps one copy however often this
					// runs.
					mBackground.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
					mBackground.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
					foreach (KeyValuePair<TNSCategory, Button> kvPair in mTabs) 
					{
						kvPair.Value.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
						kvPair.Value.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
					}

					foreach (Backgrounds background in Enum.GetValues(typeof(Backgrounds)))
					{
						WindowBase hoverBackground = GetBackground(background).GetChildByID((uint)ControlIds.HoverBackground, true);
						if (hoverBackground != null)
						{
							hoverBackground.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
							hoverBackground.MouseMove += new UIEventHandler<UIMouseEventArgs>(OnMouseOn);
						}
					}

					SceneMgrWindow Scene = UIManager.GetSceneWindow();
					Scene.MouseMove -= new UIEventHandler<UIMouseEventArgs>(OnMouseOff);

					mHovering = false;
				}
			}
		}

        /// <summary>
        /// Close the TNS window.
        /// </summary>
        private void Close()
        {
            // The panel slides shut, but holder visibility stays as it is.
            mGlideEffect.TriggerEffect(false);
            mOpen = false;
            mToggleButton.Selected = false;
            ResetGlows();
        }

        /// <summary>
        /// Turns off all glows in Tabs and Text.
        /// </summary>
        private void ResetGlows()
        {
            foreach (KeyValuePair<TNSCategory, WindowBase> glow in mTabGlows)
            {
                SetGlow(glow.Value, false);
            }

            SetGlow(mMaxTextGlow, false);
        }

		/// <summary>
		/// Remove timeout task (closes tns)
		/// </summary>
        private void RemoveTimeoutTask()
		{
			if (null != mTimeoutTask)
			{
				// Disabling and destroying the task by its ObjectId stops it from running; nulling
				// the field makes repeat calls do nothing.
				Simulator.DisableScript(mTimeoutTask.ObjectId);
				Simulator.DestroyObject(mTimeoutTask.ObjectId);
				mTimeoutTask = null;
			}
		}

		/// <summary>
		/// Starts the capture notification delay task
		/// </summary>
        private void AddShowDelayTask()
		{
			// Replacing the pending task restarts the countdown. Adds at 0.0 and 0.3 give a single
			// Show at 0.8 when kShowDelay is 0.5.
			RemoveShowDelayTask();

			mShowDelayTask = new OneShotFunctionTask(new Function(Show), StopWatch.TickStyles.Simulation, kShowDelay, false, false);
			Simulator.AddObject(mShowDelayTask);
		}
		
		/// <summary>
		/// Removes the capture delay task
		/// </summary>
		private void RemoveShowDelayTask()
		{
			if (null != mShowDelayTask)
			{
				Simulator.DisableScript(mShowDelayTask.ObjectId);
				Simulator.DestroyObject(mShowDelayTask.ObjectId);
				mShowDelayTask = null;
			}
		}

        /// <summary>
        /// Updates the page information for the T&S window.
        /// </summary>
        private void UpdatePageInfo()
        {
			// if the number of notifications is less than 2 then hide controls for multiple notifications
			if (mNotifications[mCurrentCategory].Count <= 1)
			{
				// With zero or one notification the paging controls are hidden and the captions
				// are left as they were.
				mPageText.Visible = false;
				mLeftButton.Visible = false;
				mRightButton.Visible = false;
				return;
			}

            // The page shown is the index plus one. With three items at index 0 the captions read
            // 1 and 3, Left is disabled and Right is enabled.
            mPageText.Visible = true;
            mLeftButton.Visible = true;
            mRightButton.Visible = true;

            // Current notification page info.
            uint pageInt = (uint)mCurrentNotification + 1;
            mPageText.Caption = pageInt.ToString();
            mPageText.AutoSize(false);

            // Maximum notification page info.
            uint maxInt = (uint)mNotifications[mCurrentCategory].Count;
            mMaxText.Caption = maxInt.ToString();
            mMaxText.AutoSize(false);
			// Right disables on the last page, and the max-count glow then goes off because no
			// newer notification is left to point to.
			mLeftButton.Enabled = (mCurrentNotification != 0);
            mRightButton.Enabled = (mCurrentNotification != (mNotifications[mCurrentCategory].Count - 1));
            if (mRightButton.Enabled == false)
                SetGlow(mMaxTextGlow, false);
        }

		/// <summary>
		/// Determines if the given category is ready for a notification
		/// based on gate criteria, such as whether prerequisite actions
		/// have occured.
		/// </summary>
		private bool ShouldAddNotification(Notification notification, TNSCategory category)
		{
			// Only Connected has gates: the ReceiveConnectTNS option must be nonzero, and an empty
			// Connected list accepts only an object whose exact type is ConnectHomeNotification,
			// so subclasses do not count. Every other category accepts everything.
			if (category == TNSCategory.Connected)
			{
				uint setting = 0;
				DeviceConfig.GetOption("ReceiveConnectTNS", out setting);

				// only do connected notifications if enabled
				if (setting == 0)
				{
					return false;
				}

				// the first notification in the category must be a ConnectHomeNotification
				if ((mNotifications[category].Count == 0) && (notification.GetType() != typeof(ConnectHomeNotification)))
				{
					return false;
				}
			}

			return true;
		}

        ~NotificationManager()
        {
            // The finalizer passes true, so Dispose skips the GC.SuppressFinalize call.
            Dispose(true);
        }

        protected virtual void Dispose(bool fromDtor)
        {
            // Cancels both tasks, disposes every notification and shuts down the layout. Nulling
            // mLayout makes any later call skip this block.
            if (mLayout != null)
            {
				RemoveShowDelayTask();
				RemoveTimeoutTask();
				ClearAll();

				mLayout.Shutdown();
                mLayout = null;
            }

            if (!fromDtor)
                GC.SuppressFinalize(this);
        }

        public void Dispose()
        {
            Dispose(false);
        }
        #endregion
    }
}
