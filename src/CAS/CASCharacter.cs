/*
 * Builds and runs the CAS character panel: tabs for the traits, voice and zodiac sign pages, plus
 * the lifetime wish, favorites and biography editors. Each editor reads from and writes to
 * Responder.Instance.CASModel. Load creates the layout and the singleton; the constructor and Init
 * wire the controls and subscribe to model events; SetState, directly or through a fade-out, ends
 * in Unload, which tears the layout down. Edits go to the model through Request* calls or property
 * setters, and the model's trait, favorites, sign and undo/redo events call back here to redraw
 * from model state. Modal pickers are queued as OneShotFunctionTask objects on Simulator instead
 * of being shown inside click handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI;
using Sims3.UI.CAS;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.UI.CAS
{
	/// <summary>
	/// Window for the layout that Load creates, acting as an ICASUINode through SetState, Activate
	/// and the UINodeShutdown event.
	/// </summary>
	public class CASCharacter : Window, ICASUINode
	{
		/// <summary>
		/// Child IDs looked up with GetChildByID. The three tab IDs double as the values of
		/// sSelectedWindow, which the constructor and OnTabClick compare against a button's ID.
		/// </summary>
		public enum ControlIDs : uint
		{
			TraitsTab			= 0x00001000, //4096
			VoicesTab			= 0x00001001, //4097
			SignTab 			= 0x00001002, //4098
			TraitsWindow		= 0x05DB8000, //98271232
			VoicesWindow		= 0x05DB8001, //98271233
			SignsWindow			= 0x05DB8002, //98271234
			DoneButton			= 0x05DB9900, //98277632
			BioButton			= 0x00004000, //16384
			BioWindow			= 0x00004001, //16385
			BioTextEdit			= 0x00004002, //16386
			BioTextLabel		= 0x00004003, //16387
		} ;
		/// <summary>
		/// Static, so the last chosen tab outlives the window: an instance built after Unload
		/// reopens on the same tab. Starts on the traits tab.
		/// </summary>
		public static uint sSelectedWindow = (uint)ControlIDs.TraitsTab;

		[Tunable, TunableComment("The time in seconds before a traits tooltip appears in CAS.")]
		internal static float kTooltipHoverDelay = 0.25f;

		/// <summary>
		/// Read by OnFavoritesVisibilityTick: a favorites popup hides once the cursor has stayed
		/// outside it for longer than this many seconds.
		/// </summary>
		[Tunable, TunableComment("The time in seconds required to hover off a favorites popup in CAS before it disappears.")]
		internal static float kFavoritesVisibilityDelay = 0.25f;

        Button mDoneButton = null;
		Window mTraitsWindow = null;
		Window mVoicesWindow = null;
		Window mSignWindow = null;
		Window mBioWindow = null;
		/// <summary>
		/// First FadeEffect found in Init, or null when the layout has none; when null, SetState
		/// unloads at once instead of fading.
		/// </summary>
		FadeEffect mFadeEffect = null;
		/// <summary>
		/// Duration the fade had when Init ran. Activate and OnFadeFinished restore it after a fast
		/// transition has set the duration to 0.
		/// </summary>
		float mFadeTime;
		/// <summary>
		/// State passed to SetState when closing with a fade, held until OnFadeFinished forwards it
		/// to the shutdown callback.
		/// </summary>
		CASState mTargetState = CASState.None;
		UINodeShutdownCallback mUINodeShutdown = null;
		/// <summary>
		/// Layout that owns this window; set by Load, then shut down, disposed and cleared by
		/// Unload.
		/// </summary>
		static Layout sCharacterLayout = null;
		/// <summary>
		/// Instance taken from the layout by Load and cleared by Unload.
		/// </summary>
		internal static CASCharacter gSingleton = null;

		/// <summary>
		/// Runs before Init. Sets each tab's selected state, and its page's visibility, from
		/// sSelectedWindow, so the page whose tab ID matches is shown and the others are hidden. It
		/// then sizes the panel to that page. mBioWindow is still null here, which is why
		/// UpdatePanelHeight null-checks it.
		/// </summary>
		public CASCharacter(uint winHandle) : base(winHandle)
		{
			// Add handlers to switch tabs
			Button tabButton = GetChildByID((uint) ControlIDs.TraitsTab, false) as Button;
			tabButton.Selected = (tabButton.ID == sSelectedWindow);
			tabButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTabClick);
			mTraitsWindow = GetChildByID((uint)ControlIDs.TraitsWindow, false) as Window;
			mTraitsWindow.Visible = tabButton.Selected;

			tabButton = GetChildByID((uint) ControlIDs.VoicesTab, false) as Button;
			tabButton.Selected = (tabButton.ID == sSelectedWindow);
			tabButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTabClick);
			mVoicesWindow = GetChildByID((uint)ControlIDs.VoicesWindow, false) as Window;
			mVoicesWindow.Visible = tabButton.Selected;

			tabButton = GetChildByID((uint) ControlIDs.SignTab, false) as Button;
			tabButton.Selected = (tabButton.ID == sSelectedWindow);
			tabButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTabClick);
			mSignWindow = GetChildByID((uint)ControlIDs.SignsWindow, false) as Window;
			mSignWindow.Visible = tabButton.Selected;

			UpdatePanelHeight();
		}

		/// <summary>
		/// Wires the controls the constructor did not: the fade, the done button, the bio editor,
		/// and then every sub-page through the Init* calls. InitTraits reads mTraitsWindow, which
		/// the constructor set, so construction must come first.
		/// </summary>
		public override void Init()
		{
			// Takes the first FadeEffect in EffectList and keeps its duration. Each non-matching
			// element sets mFadeEffect to null through the as-cast, so the field ends null when
			// the list holds no FadeEffect.
			foreach (object o in EffectList)
			{
				mFadeEffect = o as FadeEffect;
				if (mFadeEffect != null)
				{
					mFadeTime = mFadeEffect.Duration;
					break;
				}
			}
			// OnFadeFinished tells a finished fade-out (unload) from a finished fade-in (restore
			// the duration).
			this.FadeTransitionFinished += new UIEventHandler<UIHandledEventArgs>(OnFadeFinished);
            mDoneButton = GetChildByID((uint)ControlIDs.DoneButton, true) as Button;
			mDoneButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnDoneButtonClick);

			mBioWindow = GetChildByID((uint)ControlIDs.BioWindow, true) as Window;
			// The full name is read once here, for the about label's caption.
			string currentName = Responder.Instance.CASModel.CurrentSimDescription.FullName;
			Text mLabelText = mBioWindow.GetChildByID((uint)ControlIDs.BioTextLabel, false) as Text;
			mLabelText.Caption = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Character:About", currentName);
			Button BioButton = GetChildByID((uint)ControlIDs.BioButton, true) as Button;
			BioButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnBioButtonClick);

			// The edit box starts with the model's Bio. Text goes back to the model only when
			// OnBioTextAccept fires, not on each keystroke.
			TextEdit mBioText = GetChildByID((uint)ControlIDs.BioTextEdit, true) as TextEdit;
			mBioText.TextAccept += new UIEventHandler<UITextEditAcceptEventArgs>(OnBioTextAccept);
			mBioText.Caption = Responder.Instance.CASModel.Bio;
			// Es macht die Maus zum Text-Curser
			mBioText.FocusAcquired +=new UIEventHandler<UIFocusChangeEventArgs>(OnBioTextEditFocusChanged);
			mBioText.FocusLost +=new UIEventHandler<UIFocusChangeEventArgs>(OnBioTextEditFocusChanged);
			mBioText.MouseMove +=new UIEventHandler<UIMouseEventArgs>(OnBioTextEditMouseMove);

			// Each Init* fetches its controls and subscribes to model events. Dispose removes the
			// trait, favorites and sign subscriptions. SetState removes the undo/redo handlers
			// from InitVoice when the panel leaves the character state.
			InitTraits();
			InitLifetimeWish();
			InitFavorites();
			InitVoice();
			InitSigns();
		}

		/// <summary>
		/// Detaches the model events registered by the Init methods. Removing through a new
		/// delegate works because delegate equality compares the target and the method.
		/// </summary>
		public override void Dispose()
		{
			Responder.Instance.CASModel.TraitsUpdated -= new TraitsUpdatedDelegate(OnLifetimeWishTraitsChanged);
			Responder.Instance.CASModel.TraitsUpdated -= new TraitsUpdatedDelegate(OnTraitsChanged);
			Responder.Instance.CASModel.FavoritesUpdated -= new FavoritesUpdatedDelegate(OnFavoritesChanged);
			Responder.Instance.CASModel.SignUpdated -= new SignUpdatedDelegate(OnSignChanged);
			base.Dispose();
		}

		/// <summary>
		/// Shows the page for the clicked tab and hides the others. Storing sender.ID keeps the
		/// choice for the next instance, and the panel is then resized to the new page.
		/// </summary>
		void OnTabClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			mTraitsWindow.Visible = (sender.ID == (uint)ControlIDs.TraitsTab);
			mVoicesWindow.Visible = (sender.ID == (uint)ControlIDs.VoicesTab);
			mSignWindow.Visible = (sender.ID == (uint)ControlIDs.SignTab);

			sSelectedWindow = sender.ID;

			UpdatePanelHeight();
		}

		/// <summary>
		/// Requests the CreateASim/Summary state with no physical or clothing sub-state, and marks
		/// the click handled.
		/// </summary>
		void OnDoneButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			CASController.Singleton.SetCurrentState(new CASState(CASTopState.CreateASim, CASMidState.Summary, CASPhysicalState.None, CASClothingState.None));
			eventArgs.Handled = true;
		}

		/// <summary>
		/// The bio button works as a toggle: its selected state after the click decides whether the
		/// bio window shows. The panel is resized because the voices page height depends on it.
		/// </summary>
		void OnBioButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			mBioWindow.Visible = eventArgs.ButtonSelected;
			UpdatePanelHeight();
		}

		/// <summary>
		/// Commits the edit box text as the sim's Bio.
		/// </summary>
		void OnBioTextAccept(WindowBase sender, UITextEditAcceptEventArgs eventArgs)
		{
			TextEdit edit = sender as TextEdit;
			Responder.Instance.CASModel.Bio = edit.Caption;
		}

		/// <summary>
		/// Focus in sets override cursor 0x1002; focus out resets it to 0.
		/// </summary>
		void OnBioTextEditFocusChanged(WindowBase sender, UIFocusChangeEventArgs args)
		{
            if (args.FocusAcquired)
            {
                UIManager.SetOverrideCursor(0x1002);
            }
            else
            {
                UIManager.SetOverrideCursor(0);
            }
		}

		/// <summary>
		/// Picks the cursor from the mouse position. Inside a rectangle built from the edit's size
		/// (offset 2 and 4, width less 40, height less 4) the cursor resets to 0. Outside it, for
		/// example in the strip along the right edge, the cursor is set to 0x1002.
		/// </summary>
		void OnBioTextEditMouseMove(WindowBase sender, UIMouseEventArgs args)
		{
			Rect vScrollRect = new Rect(2f, 4f, sender.Area.Width - 40f, sender.Area.Height - 4f);
			if (vScrollRect.Contains(args.MousePosition))
			{
				UIManager.SetOverrideCursor(0);
			}
			else
			{
                UIManager.SetOverrideCursor(0x1002);
			}
		}

		/// <summary>
		/// Undo and redo both rebuild the trait icons from whatever the model now reports.
		/// </summary>
		void OnUndo()
		{
			UpdateTraitsUIFromModel();
		}

		void OnRedo()
		{
			UpdateTraitsUIFromModel();
		}

		/// <summary>
		/// Called when a fade ends. A hidden window means a fade-out, as started by SetState: the
		/// callback gets the stored target state, the controller is deactivated, and Unload runs
		/// later as a one-shot simulator task instead of inside this handler.
		/// </summary>
		void OnFadeFinished(WindowBase sender, UIHandledEventArgs args)
		{
			if (!Visible)
			{
				if (null != mUINodeShutdown)
				{
					mUINodeShutdown(mTargetState);
				}

				CASController.Singleton.Activate(false);

				Simulator.AddObject(new OneShotFunctionTask(new Function(Unload)));
			}
			else
			{
				// A fade-in has ended; restore the saved duration in case Activate(true) set it to
				// 0.
				mFadeEffect.Duration = mFadeTime;
			}
		}

		/// <summary>
		/// Matches the panel height to the visible page. The voices page borrows the traits page
		/// height while the bio window is open. If no page is visible, the area is left unchanged.
		/// </summary>
		void UpdatePanelHeight()
		{
			// Resize this window based on the sub-window being displayed
			if (mTraitsWindow.Visible)
			{
				// Area is read into a local, changed, and written back as a whole.
				Rect aRect = Area;
				aRect.Height = mTraitsWindow.Area.Height;
				Area = aRect;
			}
			else if (mVoicesWindow.Visible)
			{
				Rect aRect = Area;
				aRect.Height = mVoicesWindow.Area.Height;

				if (mBioWindow != null && mBioWindow.Visible)
				{
					aRect.Height = mTraitsWindow.Area.Height;
				}

				Area = aRect;
			}
			else if (mSignWindow.Visible)
			{
				Rect aRect = Area;
				aRect.Height = mSignWindow.Area.Height;
				Area = aRect;
			}
		}

		#region ICASUINode implementation
		/// <summary>
		/// Leaving the Character mid-state closes the panel. The undo/redo handlers from here and
		/// from InitVoice are removed, then the panel either unloads at once or starts a fade-out
		/// that OnFadeFinished completes. Entering the Character mid-state makes this the
		/// controller's current node and subscribes OnUndo and OnRedo.
		/// </summary>
		public void SetState(CASState state)
		{
			CASMidState midState = state.mMidState;
			if (midState != CASMidState.Character)
			{
				Audio.StartSound("ui_hardwindow_close");

				Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
				Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);
				Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(UndoVoiceVariation);
				Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(RedoVoiceVariation);
				Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(UndoPitchSliderChange);
				Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(RedoPitchSliderChange);
				// Kept for OnFadeFinished, which runs after this method has returned.
				mTargetState = state;
				// With no fade effect, or when the window is already hidden, the callback,
				// controller deactivation and Unload all run here instead of in OnFadeFinished.
				if (mFadeEffect == null || !Visible)
				{
					if (null != mUINodeShutdown)
					{
						mUINodeShutdown(state);
					}
					CASController.Singleton.Activate(false);
					Unload();
				}
				else
				{
					// Force it non-visible to initiate the fade.
					this.Visible = false;
				}
			}
			else
			{
				CASController.Singleton.mCurrUINode = this;
				// Removing before adding means repeated SetState calls with the Character
				// mid-state leave one subscription each instead of stacking duplicates; removing a
				// handler that is not subscribed does nothing.
				Responder.Instance.CASModel.UndoSelected -= new UndoRedoSelected(OnUndo);
				Responder.Instance.CASModel.RedoSelected -= new UndoRedoSelected(OnRedo);
				Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(OnUndo);
				Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(OnRedo);
			}
		}

		/// <summary>
		/// Shows the panel. fastTransition sets the fade duration to 0 so the panel appears at
		/// once; otherwise the saved duration is used.
		/// </summary>
		public void Activate(bool fastTransition)
		{
			if (mFadeEffect != null)
			{
				if (fastTransition)
				{
					mFadeEffect.Duration = 0.0f;
				}
				else
				{
					mFadeEffect.Duration = mFadeTime;
				}
			}
			this.Visible = true;
			Audio.StartSound("ui_hardwindow_open");
		}

		/// <summary>
		/// Custom accessors serialize changes to the shutdown callback on this instance's lock.
		/// SetState or OnFadeFinished invokes the callback.
		/// </summary>
		public event UINodeShutdownCallback UINodeShutdown
		{
			add
			{
				lock(this)
				{
					mUINodeShutdown += value;
				}
			}
			remove
			{
				lock(this)
				{
					mUINodeShutdown -= value;
				}
			}
		}
		#endregion

		#region  ----- Lifetime Wish code -----
		const int kMaxViewableWishes = 6;	// the max number of wish buttons I'll show

		/// <summary>
		/// Twelve consecutive sign button IDs, start through end inclusive. A button's offset from
		/// SignButtonStart is its Zodiac value, so IDs and enum order must stay aligned.
		/// </summary>
		enum SignControlId : uint
		{
			SignButtonStart		= 0x09000000,	// 150994944
			SignButtonEnd		= 0x0900000B,	// 150994955
			Randomize			= 0x0900000C,	// 150994956
		};

		/// <summary>
		/// Hooks the twelve sign buttons and the randomize button, shows the model's current sign,
		/// and then subscribes so that later sign changes redraw the buttons.
		/// </summary>
		void InitSigns()
		{
			for (SignControlId ii = SignControlId.SignButtonStart; ii <= SignControlId.SignButtonEnd; ii++)
			{
				Button b = GetChildByID((uint)ii, true) as Button;
				b.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSignClick);
			}

			Button r = GetChildByID((uint)SignControlId.Randomize, true) as Button;
			r.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRandomizeSignsClick);

			UpdateSignsButtons();
			Responder.Instance.CASModel.SignUpdated += new SignUpdatedDelegate(OnSignChanged);
		}

		/// <summary>
		/// Clears every sign button, then selects the one at SignButtonStart plus the Zodiac value;
		/// for example, value 3 selects SignButtonStart+3.
		/// </summary>
		void UpdateSignsButtons()
		{
			ICASModel model = Responder.Instance.CASModel;

			for (SignControlId ii = SignControlId.SignButtonStart; ii <= SignControlId.SignButtonEnd; ii++)
			{
				Button b = GetChildByID((uint)ii, true) as Button;
				b.Selected = false;
			}

			Button selected = GetChildByID((uint)SignControlId.SignButtonStart + (uint)model.Zodiac, true) as Button;
			selected.Selected = true;
		}

		/// <summary>
		/// Static, so it needs no panel instance. Next(0, 12) yields 0 to 11, the same offsets that
		/// the twelve sign buttons cover. Buttons are not updated here directly.
		/// </summary>
		public static void RandomizeSign()
		{
			ICASModel model = Responder.Instance.CASModel;

			Random rnd = new Random();
			model.RequestSetSign((Zodiac)rnd.Next(0, 12));
		}

		void OnSignChanged(Zodiac zodiac)
		{
			UpdateSignsButtons();
		}

		/// <summary>
		/// Converts the button ID back to a Zodiac by its offset; for example, SignButtonStart+5
		/// gives value 5. The selection shown is redrawn from the model, not from this click.
		/// </summary>
		void OnSignClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			Responder.Instance.CASModel.RequestSetSign((Zodiac)(sender.ID - (uint)SignControlId.SignButtonStart));
		}

		void OnRandomizeSignsClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			CASCharacter.RandomizeSign();
		}

		/// <summary>
		/// Loads the CASCharacter layout into the CAS UI category and takes the window with export
		/// ID 1 as the singleton.
		/// </summary>
		internal static void Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASCharacter", 0);
			sCharacterLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.CAS);
			gSingleton = sCharacterLayout.GetWindowByExportID(1) as CASCharacter;
		}

		/// <summary>
		/// Clears the singleton first, then shuts down and disposes the layout. The null check and
		/// the reset make a repeated call do nothing further.
		/// </summary>
		static void Unload()
		{
			gSingleton = null;

			if (sCharacterLayout != null)
			{
				sCharacterLayout.Shutdown();
				sCharacterLayout.Dispose();
				sCharacterLayout = null;
			}
		}

		/// <summary>
		/// Button0 to Button5 are six consecutive IDs that match kMaxViewableWishes. Code addresses
		/// them as Button0 plus an index, so a button's offset is its slot number.
		/// </summary>
		enum WishControlId : uint
		{
            LifetimeWishWindow = 0x07000000,	// 117440512

             TextWishName      = 0x07000002,	// 117440514
             TextDescription   = 0x07000003,	// 117440515
             TextRequirements  = 0x07000004,	// 117440516

             ScrollWindow      = 0x07000005,	// 117440517

            Button0            = 0x07000010,	// 117440528
            Button1            = 0x07000011,	// 117440529
            Button2            = 0x07000012,	// 117440530
            Button3            = 0x07000013,	// 117440531
            Button4            = 0x07000014,	// 117440532
            Button5            = 0x07000015,	// 117440533

             PickerButton      = 0x07000020,   // 117440544
		};
		/// <summary>
		/// Slot array filled by InitLifetimeWish; index i holds the button with ID Button0+i.
		/// </summary>
		Button[] mWishButtons = new Button[kMaxViewableWishes];
		Button mPickerButton = null;
		Text mWishName = null;
		Text mDescriptionText = null;
		Text mRequirementsText = null;
		ScrollWindow mScrollWindow = null;
		/// <summary>
		/// Original areas of the name and description texts. SelectWish restores them before
		/// AutoSize fits the new text.
		/// </summary>
		Rect mScrollContentsAreaName;
		Rect mScrollContentsAreaDescription;
		List<IInitialMajorWish> mAllLifetimeWishes = null;	// all wishes
		List<IInitialMajorWish> mLifetimeWishes = null;		// currently allowed wishes

		/// <summary>
		/// Returns the first bullet for index 0 and the second for any other index. Returns null
		/// when the wish is null, the text is null or empty, or the text contains "****".
		/// </summary>
		public static string GetLifetimeWishBullet(IInitialMajorWish wish, ISimDescription simDesc, int index)
		{
			if (wish == null) return null;

			string wishBullet = (index == 0) ? wish.GetMajorWishBullet1(simDesc) : wish.GetMajorWishBullet2(simDesc);
			if (!string.IsNullOrEmpty(wishBullet) && !wishBullet.Contains("****")) return wishBullet;

			return null;
		}

		/// <summary>
		/// Joins up to two bullets, each prefixed "* ", with Environment.NewLine. A missing first
		/// bullet gives null even when a second exists. Example: "Reach level 10" and "Earn money"
		/// give "* Reach level 10", a newline, then "* Earn money"; with only the first, the result
		/// is "* Reach level 10".
		/// </summary>
		public static string GetLifetimeWishBullets(IInitialMajorWish wish, ISimDescription simDesc)
		{
			string bullet1 = GetLifetimeWishBullet(wish, simDesc, 0);
			if (bullet1 == null) return null;
			bullet1 = bullet1.Insert(0, "* ");

			string bullet2 = GetLifetimeWishBullet(wish, simDesc, 1);
			if (bullet2 == null) return bullet1;
			bullet2 = bullet2.Insert(0, "* ");

			return bullet1 + System.Environment.NewLine + bullet2;
		}

		/// <summary>
		/// Sims with no YoungAdult, Adult or Elder age bit, such as a Teen or a Child, get the area
		/// hidden and no trait subscription, unless the controller's ShowLifetimeWishesCheat is on.
		/// Otherwise the method binds the text, scroll and button controls, sets the starting text,
		/// fills the slots, and subscribes to trait changes.
		/// </summary>
		void InitLifetimeWish()
		{
			ICASModel model = Responder.Instance.CASModel;

			Window lifetimeWindow = GetChildByID((uint)WishControlId.LifetimeWishWindow, true) as Window;
			bool isYoung = (model.Age & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) == 0;

			// Get all of the wishes.
			mAllLifetimeWishes = model.GetAllLifetimeWishes();

			if (!CASController.Singleton.ShowLifetimeWishesCheat)
			{
				if (isYoung)
				{
					lifetimeWindow.Visible = false;
	                // Removing a handler has no effect when none was subscribed.
	                model.TraitsUpdated -= new TraitsUpdatedDelegate(OnLifetimeWishTraitsChanged);
		            return;
				}
			}

            lifetimeWindow.Visible = true;

			mWishName				= GetChildByID((uint)WishControlId.TextWishName, true) as Text;
			mRequirementsText		= GetChildByID((uint)WishControlId.TextRequirements, true) as Text;
			mDescriptionText		= GetChildByID((uint)WishControlId.TextDescription, true) as Text;
			mScrollWindow			= GetChildByID((uint)WishControlId.ScrollWindow, true) as ScrollWindow;

			mScrollWindow.VerticalScrollBar.ArrowDelta = 10;

			mScrollContentsAreaName = mWishName.Area;
			mScrollContentsAreaDescription = mDescriptionText.Area;

			// Loops over the six IDs Button0 to Button0+5; subtracting Button0 gives array slots 0
			// to 5.
			for (uint i = (uint)WishControlId.Button0; i < (uint)(WishControlId.Button0 + kMaxViewableWishes); i++)
			{
				mWishButtons[i - (int)WishControlId.Button0] = GetChildByID(i, true) as Button;
				mWishButtons[i - (int)WishControlId.Button0].Click += new UIEventHandler<UIButtonClickEventArgs>(OnWishButtonClick);
			}

			mPickerButton = GetChildByID((uint)WishControlId.PickerButton, true) as Button;
			// The picker button shares the slot handler. In that handler, a sender whose Tag is
			// null opens the wish picker dialog.
			mPickerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnWishButtonClick);

			// Sets the starting text (no wish given), then fills the slot buttons.
			SelectWish(null);
			UpdateAvailableDreams();
            model.TraitsUpdated += new TraitsUpdatedDelegate(OnLifetimeWishTraitsChanged);
		}

		/// <summary>
		/// Refills the slot buttons from the model's currently allowed wishes, placing wish number
		/// i in slot i. If no slot holds the stored LifetimeWish and the model can still resolve
		/// it, that wish goes into the next free slot and the picker is shown. The Button5 block
		/// runs when a match was found, when no wish is set, or when the stored wish is unknown.
		/// </summary>
		void UpdateAvailableDreams()
		{
			ICASModel model = Responder.Instance.CASModel;
			mLifetimeWishes = model.GetLifetimeWishes();

			// Populate the wish buttons...
			ISimDescription simDesc = model.CurrentSimDescription;

			// True when the sim has at least one trait; slots are enabled only then.
			bool noTraits = model.GetCurrentTraits().Count > 0;

			uint i = 0;
            uint wish = model.LifetimeWish;

            // A LifetimeWish of 0 means none is chosen, so there is nothing to find.
            bool wishChoiceFound = (wish == 0);

			foreach (IInitialMajorWish w in mLifetimeWishes)
			{
				if (UpdateButton(w, i, wish, noTraits, simDesc))
                    wishChoiceFound = true;

				i++;
			}

			if (!wishChoiceFound)
			{
				// Example: the allowed list holds four wishes and the stored wish is not among
				// them, so slots 0 to 3 are filled and the stored wish goes into slot 4.
				IInitialMajorWish pickedWish = model.GetLifetimeWish(wish);
				if (pickedWish != null)
				{
					UpdateButton(pickedWish, i, wish, noTraits, simDesc);
					mPickerButton.Enabled = true;
					mPickerButton.Visible = true;
				}
				else
				{
                    // An unknown stored wish is treated like a found one, so control goes on to
                    // the Button5 block below.
                    wishChoiceFound = true;
				}
			}

			if (wishChoiceFound)
			{
				// Button5 is the last slot. With traits it is enabled and deselected and the
				// picker is shown; without traits it is disabled, untagged and deselected.
				Button noWish = GetChildByID((uint)WishControlId.Button5, true) as Button;
				if (noWish != null)
				{
					if (noTraits)
					{
						noWish.Enabled = true;
						noWish.Selected = false;
						mPickerButton.Enabled = true;
						mPickerButton.Visible = true;
					}
					else
					{
						noWish.Enabled = false;
						noWish.Tag = null;
						noWish.Selected = false;
					}
				}
			}
		}

		/// <summary>
		/// Draws a wish into a slot. Drawable layer 1 gets the primary icon; layer 2 gets the
		/// secondary icon, or none when the key is invalid. With traits, the slot is enabled,
		/// tagged, given the wish name as tooltip, and selected when the wish's PrimitiveId equals
		/// currentWish, which is the only case that returns true. Without traits it shows but stays
		/// disabled and unselected. A missing button returns false.
		/// </summary>
		bool UpdateButton(IInitialMajorWish wish, uint index, uint currentWish, bool hasTraits, ISimDescription simDesc)
		{
			Button b = GetChildByID((uint)(WishControlId.Button0 + index), true) as Button;
			if (b != null)
			{
				MultiDrawable mDraw = b.Drawable as MultiDrawable;

				IconDrawable iDraw = mDraw[1] as IconDrawable;
				if (iDraw != null) iDraw.Image = UIManager.LoadUIImage(wish.PrimaryIconKey);

				ImageDrawable oDraw = mDraw[2] as ImageDrawable;
				ResourceKey secondaryKey = wish.SecondaryIconKey;
				if (oDraw != null)
				{
					if (secondaryKey != ResourceKey.kInvalidResourceKey)
						oDraw.Image = UIManager.LoadUIImage(secondaryKey);
					else
						oDraw.Image = null;
				}

        		b.Visible = true;

				if (hasTraits)
				{
					b.Enabled = true;
					b.Tag = wish;
					b.TooltipText = wish.GetMajorWishName(simDesc);

					b.Selected = (wish.PrimitiveId == currentWish);
					if (b.Selected)
					{
						return true;
					}
				}
				else
				{
					b.Enabled = false;
					b.Selected = false;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the name, requirements and description texts, then lays them out again. No traits
		/// blanks all three. A non-null wish shows that wish. Null shows the stored LifetimeWish if
		/// the model resolves it; otherwise it shows a gendered prompt naming the sim, with blank
		/// name and requirements.
		/// </summary>
		void SelectWish(IInitialMajorWish wish)
		{
			ICASModel model = Responder.Instance.CASModel;
			ISimDescription simDesc = model.CurrentSimDescription;

			if (model.GetCurrentTraits().Count <= 0)
			{
				mWishName.Caption = "";
				mRequirementsText.Caption = "";
				mDescriptionText.Caption = "";
			}
			else
			{
				if (wish != null)
				{
					mWishName.Caption = wish.GetMajorWishName(simDesc);
					mRequirementsText.Caption = GetLifetimeWishBullets(wish, simDesc);
					mDescriptionText.Caption = wish.GetMajorWishDescription(simDesc);
				}
				else
				{
					string desc;

					ISimDescription currModel = model.CurrentSimDescription;
                    IInitialMajorWish pickedWish = null;
                    if (model.LifetimeWish != 0)
                        pickedWish = model.GetLifetimeWish(model.LifetimeWish);
                    
                    if (pickedWish == null)
                    {
						string name = currModel.FullName;
						// A full name that is a single space is replaced with the localized
						// no-name string before it goes into the prompt.
						if (name == " ")
						{
							name = Responder.Instance.LocalizationModel.LocalizeString("UI/Feedback/CAS:NoName", new string[0]);
						}
						// The boolean picks the female form of the prompt for female sims.
						desc = Responder.Instance.LocalizationModel.LocalizeString((currModel.Gender == CASAgeGenderFlags.Female), "Ui/Caption/CAS:WishPrompt", new string[] {name});
						mWishName.Caption = "";
                        mRequirementsText.Caption = "";
                    }
                    else
                    {
                        desc = pickedWish.GetMajorWishDescription(currModel);
                        mRequirementsText.Caption = GetLifetimeWishBullets(pickedWish, simDesc);
						mWishName.Caption = pickedWish.GetMajorWishName(currModel);
                    }
                    
                    mDescriptionText.Caption = desc;
				}
			}

			// Layout pass: scroll to the top, restore the saved areas so AutoSize starts from the
			// original sizes, then stack the texts with 10-unit gaps. Example: a name ending at y
			// 30 puts the requirements at y 40. If the requirements end at 80, the description
			// goes to 90; with empty requirements it goes to 40.
			mScrollWindow.VerticalScrollBar.Value = mScrollWindow.VerticalScrollBar.MinValue;
			mWishName.Area = mScrollContentsAreaName;
			mDescriptionText.Area = mScrollContentsAreaDescription;

			mWishName.AutoSize(true);
			mRequirementsText.AutoSize(true);
			mDescriptionText.AutoSize(true);

			mRequirementsText.Position = new Vector2(mRequirementsText.Position.x, mWishName.Area.BottomRight.y + 10.0f);

			WindowBase lastElement = String.IsNullOrEmpty(mRequirementsText.Caption) ? mWishName : mRequirementsText;
			mDescriptionText.Position = new Vector2(mDescriptionText.Position.x, lastElement.Area.BottomRight.y + 10.0f);

			// Scrollbars are recomputed after the content has its final positions: vertical as
			// needed, horizontal never.
			mScrollWindow.SetupScrollbars(ScrollbarSettings.Never, ScrollbarSettings.AsNeeded);
		}

		/// <summary>
		/// Queued by OnWishButtonClick as a simulator task, and shows the modal picker. A chosen
		/// wish is shown, stored in the model, and drawn selected into the last slot
		/// (kMaxViewableWishes - 1, which is 5) with traits assumed. A null result changes nothing.
		/// </summary>
		void CustomWishDialog()
		{
			ICASModel model = Responder.Instance.CASModel;
			ISimDescription simDesc = model.CurrentSimDescription;

			IInitialMajorWish wish = null;
			wish = WishPickerDialog.Show(simDesc, model.LifetimeWish, mLifetimeWishes, mAllLifetimeWishes, true /* modal */, false /* not new sim */);

			if (wish != null)
			{
				SelectWish(wish);
				Responder.Instance.CASModel.LifetimeWish = wish.PrimitiveId;
				UpdateButton(wish, (uint)kMaxViewableWishes - 1, wish.PrimitiveId, true, simDesc);

				mPickerButton.Enabled = true;
				mPickerButton.Visible = true;
			}
		}

		/// <summary>
		/// A tagged slot changes the stored wish only when it differs, so clicking the current wish
		/// again does nothing. A sender without a Tag queues CustomWishDialog as a simulator task.
		/// </summary>
		void OnWishButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Button button = sender as Button;
			if (button != null && button.Tag != null)
			{
				IInitialMajorWish wish = button.Tag as IInitialMajorWish;

				if (Responder.Instance.CASModel.LifetimeWish != wish.PrimitiveId)
				{
					SelectWish(wish);
					Responder.Instance.CASModel.LifetimeWish = wish.PrimitiveId;
				}
			}
			else
			{
				Simulator.AddObject(new OneShotFunctionTask(new Function(CustomWishDialog)));
			}
		}

        /// <summary>
        /// For sims with a YoungAdult, Adult or Elder bit, any trait change clears the lifetime
        /// wish, resets the text, and refills the slots for the new traits. Other sims keep their
        /// value.
        /// </summary>
        void OnLifetimeWishTraitsChanged()
		{
			ICASModel model = Responder.Instance.CASModel;
			bool isYoung = (model.Age & (CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder)) == 0;

			if (!isYoung)
			{
				model.LifetimeWish = 0;
				SelectWish(null);
                UpdateAvailableDreams();
			}
		}

		/// <summary>
		/// Selects one of the six slots at random, since Next(6) gives 0 to 5, then shows and
		/// stores the wish tagged on it.
		/// </summary>
		void OnLifetimeWishRandomizeClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			Random rnd = new Random();
			Button pickedButton = mWishButtons[rnd.Next(kMaxViewableWishes)];
			pickedButton.Selected = true;

			IInitialMajorWish wish = pickedButton.Tag as IInitialMajorWish;
			SelectWish(wish);
			Responder.Instance.CASModel.LifetimeWish = wish.PrimitiveId;
		}
		#endregion

		#region  ----- Voice Subpart code -----
		/// <summary>
		/// Voice button IDs in the order A, B, C, followed by the pitch slider.
		/// </summary>
		enum VoiceControlId : uint
		{
			VoiceButtonOne			= 0x08000001, // 134217729
			VoiceButtonTwo			= 0x08000002, // 134217730
			VoiceButtonThree		= 0x08000003, // 134217731
			VoiceSlider				= 0x08000004, // 134217732
		};
		Button voiceButtonA = null;
		Button voiceButtonB = null;
		Button voiceButtonC = null;
		/// <summary>
		/// Set on mouse-down. Together with mValueChanged, it decides on mouse-up whether a drag
		/// changed the pitch.
		/// </summary>
		bool mSliderMouseDown = false;
		bool mValueChanged = false;
		/// <summary>
		/// Pitch before the current drag. It is captured on mouse-down and passed to
		/// RequestSetPitch on mouse-up.
		/// </summary>
		float mOldPitchSliderValue = 0.0f;

		uint mCurrentPlayingSound = 0; //There's no sound playing right now.
		Slider mPitchSlider = null;

		/// <summary>
		/// Selects the button for the model's voice variation and lays the buttons out for the
		/// sim's age. With one voice, only A remains and moves to B's spot. With two, C is hidden
		/// and A and B move to the midpoints of neighbouring spots; for example, x 0, 100 and 200
		/// become A at 50 and B at 150. Three or zero voices leave the layout as it is.
		/// </summary>
		void InitVoice()
		{
			ICASModel model = Responder.Instance.CASModel;
			VoiceVariationType currentVariation = model.VoiceVariation;

			voiceButtonA = GetChildByID((uint)VoiceControlId.VoiceButtonOne, true) as Button;
			voiceButtonA.Click += new UIEventHandler<UIButtonClickEventArgs>(OnVoiceButtonClick);
			voiceButtonA.Selected = (currentVariation == VoiceVariationType.A);

			voiceButtonB = GetChildByID((uint)VoiceControlId.VoiceButtonTwo, true) as Button;
			voiceButtonB.Click += new UIEventHandler<UIButtonClickEventArgs>(OnVoiceButtonClick);
			voiceButtonB.Selected = (currentVariation == VoiceVariationType.B);

			voiceButtonC = GetChildByID((uint)VoiceControlId.VoiceButtonThree, true) as Button;
			voiceButtonC.Click += new UIEventHandler<UIButtonClickEventArgs>(OnVoiceButtonClick);
			voiceButtonC.Selected = (currentVariation == VoiceVariationType.C);

			int numVoices = CASCharacter.GetNumVoiceTypes(model.Age);
			switch (numVoices)
			{
			case 1:
				voiceButtonA.Position = voiceButtonB.Position;
				voiceButtonB.Visible = false;
				voiceButtonC.Visible = false;
				break;
			case 2:
				voiceButtonA.Position = (voiceButtonB.Position + voiceButtonA.Position) / 2;
				voiceButtonB.Position = (voiceButtonC.Position + voiceButtonB.Position) / 2;
				voiceButtonC.Visible = false;
				break;
			default:
				// do nothing
				break;
			}

			mPitchSlider = GetChildByID((uint)VoiceControlId.VoiceSlider, true) as Slider;
			mPitchSlider.SliderValueChange += new UIEventHandler<UIValueChangedEventArgs> (OnPitchSliderValueChanged);
			mPitchSlider.MouseUp += new UIEventHandler<UIMouseEventArgs>(OnPitchSliderMouseUp);
			mPitchSlider.MouseDown += new UIEventHandler<UIMouseEventArgs>(OnPitchSliderMouseDown);

			// The slider holds an integer, so the modifier is scaled by MaxValue and truncated.
			// For example, 0.456 with MaxValue 100 gives 45, which reads back as 0.45.
			mPitchSlider.Value = (int)(model.VoicePitchModifier * mPitchSlider.MaxValue);

			// SetState removes these four handlers when the panel leaves the character state.
			Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(UndoVoiceVariation);
			Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(RedoVoiceVariation);
			Responder.Instance.CASModel.UndoSelected += new UndoRedoSelected(UndoPitchSliderChange);
			Responder.Instance.CASModel.RedoSelected += new UndoRedoSelected(RedoPitchSliderChange);
		}

		/// <summary>
		/// Builds the preview sound name: "vo_cas_playera", then an age or gender suffix, then a
		/// letter offset from 'a' by the variation's numeric value. Baby adds _b, Toddler _p and
		/// Child _c; Teen and older add _m for male and _f otherwise. Example: an adult male with a
		/// variation whose value is 1 gives "vo_cas_playera_mb". If the age bits match no case, for
		/// example when several are set, no age suffix is added.
		/// </summary>
		string GetVoiceName(VoiceVariationType variationType)
		{
			string voice = "vo_cas_playera";
			CASAgeGenderFlags genderFlags = Responder.Instance.CASModel.Age | Responder.Instance.CASModel.Gender;
			// Age and gender are masked out of the combined flags, so each switch sees only its
			// own bits.
			CASAgeGenderFlags age = (genderFlags & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder));
			CASAgeGenderFlags gender = (genderFlags & (CASAgeGenderFlags.Male | CASAgeGenderFlags.Female));
			switch(age)
			{
			case CASAgeGenderFlags.Baby:
				voice += "_b";
				break;
			case CASAgeGenderFlags.Toddler:
				voice += "_p";
				break;
			case CASAgeGenderFlags.Child: 
				voice += "_c";
				break;
			case CASAgeGenderFlags.Teen:
			case CASAgeGenderFlags.YoungAdult:
			case CASAgeGenderFlags.Adult:
			case CASAgeGenderFlags.Elder:
				voice += ((gender == CASAgeGenderFlags.Male) ? "_m" : "_f");
				break;
			}

			// The below code assumes that the appended variation always begins at 'a', and so long as
			// the VoiceVariationType enum defines an entry for each sound, this will cause it to play the
			// correct sound.  However, this would probably be an issue if the sound names themselves change.
			voice += (char)((ushort)'a' + (ushort)variationType);
			return voice;			
		}

		/// <summary>
		/// Maps a single age flag to 0 (Baby) through 6 (Elder) for the sound's age property. Any
		/// other value, including several flags together, gives 0.
		/// </summary>
		float GetAgeValue(CASAgeGenderFlags age)
		{
			switch(age)
			{
				case CASAgeGenderFlags.Baby:
					return 0f;
				case CASAgeGenderFlags.Toddler:
					return 1f;
				case CASAgeGenderFlags.Child:
					return 2f;
				case CASAgeGenderFlags.Teen:
					return 3f;
				case CASAgeGenderFlags.YoungAdult:
					return 4f;
				case CASAgeGenderFlags.Adult:
					return 5f;
				case CASAgeGenderFlags.Elder:
					return 6f;
				default:
					return 0f;
			}
		}

		/// <summary>
		/// Masks off the non-age bits. Teen and older get 3 voices, Child 2 and Toddler 1; Baby, or
		/// an empty or combined age, gets 0.
		/// </summary>
		public static int GetNumVoiceTypes(CASAgeGenderFlags ageGender)
		{
			CASAgeGenderFlags flags = ageGender & (CASAgeGenderFlags.Baby | CASAgeGenderFlags.Toddler | CASAgeGenderFlags.Child | CASAgeGenderFlags.Teen | CASAgeGenderFlags.YoungAdult | CASAgeGenderFlags.Adult | CASAgeGenderFlags.Elder);
			switch (flags)
			{
				case CASAgeGenderFlags.Teen:
				case CASAgeGenderFlags.YoungAdult:
				case CASAgeGenderFlags.Adult:
				case CASAgeGenderFlags.Elder:
					return 3;
				case CASAgeGenderFlags.Child:
					return 2;
				case CASAgeGenderFlags.Toddler:
					return 1;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Only one preview plays at a time. The previous sound ID is stopped, then a new sound is
		/// created, given its age and pitch properties, and started. Its ID is kept so the next
		/// preview can stop it.
		/// </summary>
		void PlayVoicePreview(VoiceVariationType voiceType, float voicePitchModifier, float ageVal)
		{
			if(mCurrentPlayingSound != 0)
			{
				// Stop any currently playing sounds.
				Audio.StopSound(mCurrentPlayingSound);
			}

			mCurrentPlayingSound = Audio.CreateSound(GetVoiceName(voiceType));
			Audio.SetSoundProperty(mCurrentPlayingSound, 0x489C3762 /*CAS_Voice_AgeGroup*/, ageVal);
			Audio.SetSoundProperty(mCurrentPlayingSound, 0x779A5FF4 /*CAS_VP_PitchModification*/, voicePitchModifier);

			Audio.StartSoundById(mCurrentPlayingSound);
		}

		void UndoVoiceVariation()
		{
			UpdateVoiceVariationUI();
		}

		void RedoVoiceVariation()
		{
			UpdateVoiceVariationUI();
		}

		/// <summary>
		/// Undo and redo both set the slider from the model's pitch, on the same scale InitVoice
		/// uses.
		/// </summary>
		void UndoPitchSliderChange()
		{
			ICASModel model = Responder.Instance.CASModel;
			mPitchSlider.Value = (int)(model.VoicePitchModifier * mPitchSlider.MaxValue);
		}

		void RedoPitchSliderChange()
		{
			ICASModel model = Responder.Instance.CASModel;
			mPitchSlider.Value = (int)(model.VoicePitchModifier * mPitchSlider.MaxValue);
		}

		/// <summary>
		/// Selects the button for the model's current variation; the other buttons' selected state
		/// is not changed here.
		/// </summary>
		void UpdateVoiceVariationUI()
		{
			ICASModel model = Responder.Instance.CASModel;
			VoiceVariationType currentVariation = model.VoiceVariation;
			switch(currentVariation)
			{
				case VoiceVariationType.A:
					voiceButtonA.Selected = true;
					break;
				case VoiceVariationType.B:
					voiceButtonB.Selected = true;
					break;
				case VoiceVariationType.C:
					voiceButtonC.Selected = true;
					break;
			}
		}


		/// <summary>
		/// Fires on each slider movement and writes Value/MaxValue straight to the model; for
		/// example, 30 of 100 gives 0.3. It also flags that the value changed.
		/// </summary>
		void OnPitchSliderValueChanged(WindowBase sender, UIValueChangedEventArgs args)
		{
			float val = (float)mPitchSlider.Value / (float)mPitchSlider.MaxValue;
			Responder.Instance.CASModel.VoicePitchModifier = val;
			mValueChanged = true;
		}

		/// <summary>
		/// At the end of a press that changed the value, the pitch from before the press goes to
		/// RequestSetPitch and the new pitch is previewed. Both flags reset on every mouse-up, so a
		/// click without movement, or a change with no press, plays nothing.
		/// </summary>
		void OnPitchSliderMouseUp(WindowBase sender, UIMouseEventArgs args)
		{
			if (mSliderMouseDown && mValueChanged)
			{
				ICASModel model = Responder.Instance.CASModel;
				model.RequestSetPitch(mOldPitchSliderValue);
				PlayVoicePreview(model.VoiceVariation, model.VoicePitchModifier, GetAgeValue(model.Age));
			}
			mSliderMouseDown = false;
			mValueChanged = false;
		}

		void OnPitchSliderMouseDown(WindowBase sender, UIMouseEventArgs args)
		{
			mOldPitchSliderValue = Responder.Instance.CASModel.VoicePitchModifier;
			mSliderMouseDown = true;
		}


		/// <summary>
		/// The model first gets RequestSetVoiceVariation with the variation that was current before
		/// the click, then the property is set to the clicked one and the preview plays. An unknown
		/// sender ID falls back to A.
		/// </summary>
		void OnVoiceButtonClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			VoiceVariationType voice;
			ICASModel model = Responder.Instance.CASModel;

			model.RequestSetVoiceVariation(model.VoiceVariation);

			switch((VoiceControlId)sender.ID)
			{
			case VoiceControlId.VoiceButtonOne:
				voice = VoiceVariationType.A;
				break;
			case VoiceControlId.VoiceButtonTwo:
				voice = VoiceVariationType.B;
				break;
			case VoiceControlId.VoiceButtonThree:
				voice = VoiceVariationType.C;
				break;
			default:
				voice = VoiceVariationType.A;
				break;
			}
			model.VoiceVariation = voice;

			PlayVoicePreview(voice, model.VoicePitchModifier, GetAgeValue(model.Age));
		}
		#endregion


		#region  ----- Traits subpart -----
		internal static readonly Color kTraitAvailableTextColor = new Color(0x19, 0x60, 0x75);
		internal static readonly Color kTraitUnavailableTextColor = new Color(0x90, 0xa0, 0xb4);

		internal static readonly Color kShadeColor1 = new Color(0xe1, 0xec, 0xff);
		internal static readonly Color kShadeColor2 = new Color(0xce, 0xe2, 0xf9);

		/// <summary>
		/// Starting value of mMaxTraits until InitTraits reads the model's MaxTraits; equal to the
		/// number of ExternalTraitIcon IDs.
		/// </summary>
		internal const int kDefaultNumTraits = 5;

		enum TraitsControlId:uint
		{
			// What controlID is the icon within a trait info button
			TraitEntryIcon				= 0x00000020, // 32

			// What controlID is the text within a trait info button
			TraitEntryText				= 0x00000022, // 34

			// The traits popup window id
			TraitsPopupWindow			= 0x05E53402, // 98907138

			// The instructional text label for the traits choice
			TraitsInstructionText		= 0x05000001, // 83886081

			// The show traits buttons
			ShowAddTraitsButton			= 0x05E53401, // 98907137

			/// <summary>
			/// Consecutive IDs, so slot n is ExternalTraitIcon1 + n; for example, slot 2 is
			/// ExternalTraitIcon3.
			/// </summary>
			ExternalTraitIcon1			= 0x05001001, // 83890177
			ExternalTraitIcon2			= 0x05001002, // 83890178
			ExternalTraitIcon3			= 0x05001003, // 83890179
			ExternalTraitIcon4			= 0x05001004, // 83890180

			ExternalTraitIcon5			= 0x05001005, // 83890181

			Randomize					= 0xAAAAAAAA
		}

		/// <summary>
		/// Sort comparer that orders traits by their names, localized for the sim's gender, so the
		/// icon order follows the names shown. string.CompareTo compares by culture.
		/// </summary>
		internal static int CompareTraits(ITraitEntryInfo traitA, ITraitEntryInfo traitB)
		{
			bool femaleSim = Responder.Instance.CASModel.Gender == CASAgeGenderFlags.Female;
			string nameA = Responder.Instance.LocalizationModel.LocalizeString(femaleSim, traitA.TraitNameInfo);
			string nameB = Responder.Instance.LocalizationModel.LocalizeString(femaleSim, traitB.TraitNameInfo);
			return nameA.CompareTo(nameB);
		}

		/// <summary>
		/// An invalid icon key gives null without trying to load anything.
		/// </summary>
		internal static UIImage GetTraitIcon(ITraitEntryInfo trait)
		{
			if(trait.IconKey == ResourceKey.kInvalidResourceKey)
			{
				return null;
			}
			return UIManager.LoadUIImage(trait.IconKey);
		}

		Button mShowAddTraitsButton = null;
		Text mTraitsInstructionText = null;
		int mMaxTraits = kDefaultNumTraits;

		/// <summary>
		/// Hooks the add-traits button, the randomize button and each icon slot that is in use so
		/// they open the traits picker or randomize. It subscribes to TraitsUpdated, then positions
		/// the slots and fills them from the model.
		/// </summary>
		void InitTraits()
		{
			mShowAddTraitsButton = GetChildByID((uint)TraitsControlId.ShowAddTraitsButton, true) as Button;
			mShowAddTraitsButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowTraitsButtonClick);

			mTraitsInstructionText = mTraitsWindow.GetChildByID((uint)TraitsControlId.TraitsInstructionText, true) as Text;

			Button mRandomizeTraits = GetChildByID((uint)TraitsControlId.Randomize, true) as Button;
			mRandomizeTraits.Click += new UIEventHandler<UIButtonClickEventArgs>(OnTraitsRandomizeClick);

			ICASModel model = Responder.Instance.CASModel;
			model.TraitsUpdated += new TraitsUpdatedDelegate(OnTraitsChanged);

			mMaxTraits = model.MaxTraits;
			// Only the first mMaxTraits icons are hooked; UpdateTraitIconPositions hides the icons
			// beyond that.
			for(int exTraits = 0; exTraits < mMaxTraits; ++exTraits)
			{
				Button exTraitControl = mTraitsWindow.GetChildByID((uint)TraitsControlId.ExternalTraitIcon1 + (uint)exTraits, true) as Button;
				if(exTraitControl != null)
				{
					// Use "Add Traits" tool-tip to clarify that this is the behavior for this control.
					exTraitControl.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Traits:AddTraits");
					exTraitControl.Click += new UIEventHandler<UIButtonClickEventArgs>(OnShowTraitsButtonClick);
				}
			}

			// Positions are set before the icons are filled, and they depend on the mMaxTraits
			// value read above.
			UpdateTraitIconPositions();

			UpdateExternalGrid();

			// Notify tutorial that traits window was opened
			Responder.Instance.TutorialModel.TriggerTutorial(TutorialTriggers.TraitsOpened);
		}

		/// <summary>
		/// Shows a trait in a slot, or clears the slot when trait is null. Icon layer 1 gets the
		/// trait icon or nothing, Tag holds the trait for the tooltip callback, and empty slots get
		/// no tooltip callback.
		/// </summary>
		void UpdateExternalTraitIcon(int index, ITraitEntryInfo trait)
		{
			Button infoButton = mTraitsWindow.GetChildByID((uint)TraitsControlId.ExternalTraitIcon1 + (uint)index, true) as Button;
			if(infoButton != null)
			{
				MultiDrawable mDrawButton = infoButton.Drawable as MultiDrawable;
				IconDrawable mTraitIconDrawable = mDrawButton[1] as IconDrawable;
				if(mTraitIconDrawable != null)
				{
					mTraitIconDrawable.Image = trait == null ? null : GetTraitIcon(trait);
					infoButton.Invalidate();
				}

				infoButton.Tag = trait;

				if(trait == null)
				{
					infoButton.CreateTooltipCallbackFunction = null;
				}
				else
				{
					infoButton.CreateTooltipCallbackFunction = new CreateTooltipCallback(CreateExternalTraitsTooltip);
				}
			}
		}

		/// <summary>
		/// Redraws every slot from the model. Traits, sorted by localized name, fill slots upward
		/// from 0, and the remaining slots up to mMaxTraits are cleared. Example: three traits and
		/// five slots fill slots 0 to 2 and clear 3 and 4. The instruction text says to add traits
		/// when there are none, and to change them otherwise.
		/// </summary>
		void UpdateExternalGrid()
		{
			// The list the model returned is sorted in place.
			List<ITraitEntryInfo> traits = Responder.Instance.CASModel.GetCurrentTraits();
			traits.Sort(CompareTraits);

			int ii = 0;
			foreach(ITraitEntryInfo trait in traits)
			{
				UpdateExternalTraitIcon(ii, trait);
				++ii;
			}

			for(int jj = ii; jj < mMaxTraits; ++jj)
			{
				UpdateExternalTraitIcon(jj, null);
			}

			mTraitsInstructionText.Caption = Responder.Instance.LocalizationModel.LocalizeString(traits.Count == 0 ? "Ui/Caption/CAS/Traits:AddTraits" : "Ui/Caption/CAS/Traits:ChangeTraits");
		}

		/// <summary>
		/// Centers mMaxTraits icons on ExternalTraitIcon3's position and keeps the gap between
		/// icons 2 and 3. Example: width 40, gap 10, icon 3 at x 200 (center 220). Five slots start
		/// at 220-100-20 = 100 and sit at 100 through 300, so icon 3 stays where it was. Four start
		/// at 220-80-15 = 125 and span 125 to 315, still centered on 220.
		/// </summary>
		void UpdateTraitIconPositions()
		{
			WindowBase mTraitIconOutline = GetChildByID((uint)TraitsControlId.ExternalTraitIcon3, true);

			float iconWidth =  mTraitIconOutline.Area.Width;

			float baseXOutline	= mTraitIconOutline.Position.x + iconWidth*0.5f;
			WindowBase mTraitIcon = GetChildByID((uint)TraitsControlId.ExternalTraitIcon2, true);
			// Gap from icon 2's right edge to icon 3's left edge.
			float dist = mTraitIconOutline.Position.x - mTraitIcon.Position.x - iconWidth;

			// Determine the starting trait position to keep the traits centered.
			float baseX = baseXOutline - (mMaxTraits*0.5f)*iconWidth - (mMaxTraits*0.5f - 0.5f)*dist;

			float traitY = mTraitIconOutline.Position.y;

			int exTraits;
			for(exTraits = 0; exTraits < mMaxTraits; ++exTraits)
			{
				WindowBase mTraitIconOutlineCopy = GetChildByID((uint)TraitsControlId.ExternalTraitIcon1 + (uint)exTraits, true);
				mTraitIconOutlineCopy.Position = new Vector2(baseX + exTraits*(iconWidth + dist), traitY);
			}

			// hide the rest
			for(; exTraits < 5; ++exTraits)
			{
				WindowBase mTraitIconOutlineCopy = GetChildByID((uint)TraitsControlId.ExternalTraitIcon1 + (uint)exTraits, true);
				mTraitIconOutlineCopy.Visible = false;
			}
		}

		void UpdateTraitsUIFromModel()
		{
			UpdateExternalGrid();
		}

		#region Tool-Tip code

		/// <summary>
		/// Places the tooltip at the icon's top-right corner, converted to screen space through its
		/// parent. The tooltip is built from the tagged trait and the sim's current traits. Returns
		/// null when the tag is not a trait.
		/// </summary>
		Tooltip CreateExternalTraitsTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
		{
			tooltipPosition = new Vector2(parent.Area.BottomRight.x, parent.Area.TopLeft.y);
			tooltipPosition = parent.Parent.WindowToScreen(tooltipPosition);

			bool femaleSim = Responder.Instance.CASModel.Gender == CASAgeGenderFlags.Female;
			if (parent.Tag is ITraitEntryInfo)
			{
				ITraitEntryInfo trait = (ITraitEntryInfo)parent.Tag;
				return new CASTraitsTooltip(trait, Responder.Instance.CASModel.GetCurrentTraits(), femaleSim);
			}

			return null;
		}

		#endregion


		#region Randomize/Pick

		/// <summary>
		/// Only asks the model to randomize; the icons are not touched here.
		/// </summary>
		void OnTraitsRandomizeClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			ICASModel model = Responder.Instance.CASModel;
			model.RandomizeTraits();
		}

		/// <summary>
		/// Trait changes redraw the icon slots and also the three favorites buttons.
		/// </summary>
		void OnTraitsChanged()
		{
			UpdateExternalGrid();
			UpdateFavoritesButtons();
		}

		/// <summary>
		/// Queues the picker as a simulator task instead of showing it inside the mouse event.
		/// </summary>
		void OnTraitsIconMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(ShowTraitsDialogTask)));
		}


		/// <summary>
		/// Queues the picker as a simulator task instead of showing it inside the click event.
		/// </summary>
		void OnShowTraitsButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Simulator.AddObject(new OneShotFunctionTask(new Function(ShowTraitsDialogTask)));
		}

		/// <summary>
		/// Runs the modal traits picker, with Done disabled and the background panels darkened for
		/// its duration. Current traits are passed in keyed by TraitGuid; Dictionary.Add throws on
		/// a repeated key. The choices are the dictionary traits valid for the sim's age and
		/// species. The dialog's result is sent with RequestSetTraits, and a null result is sent as
		/// an empty list.
		/// </summary>
		void ShowTraitsDialogTask()
		{
			ICASModel model = Responder.Instance.CASModel;
			CASAgeGenderFlags age = model.Age;

			mDoneButton.Enabled = false;
			Dictionary<ulong, ITraitEntryInfo> currentTraits = new Dictionary<ulong, ITraitEntryInfo>();
			foreach (ITraitEntryInfo trait in model.GetCurrentTraits())
			{
				currentTraits.Add(trait.TraitGuid, trait);
			}

			List<ITraitEntryInfo> traitChoices = new List<ITraitEntryInfo>();
			// Age and species are combined into one flag set and converted to availability flags
			// for the validity test.
			CASAGSAvailabilityFlags ageGenderSpecies = CASUtils.CASAGSAvailabilityFlagsFromCASAgeGenderFlags(age | model.Species);

			foreach (ITraitEntryInfo t in model.GetDictionaryTraits())
			{
				if (t.TraitValidForAgeSpecies(ageGenderSpecies))
				{
					traitChoices.Add(t);
				}
			}

			List<ulong> pickedTraits = null;
			CASController.DarkenBackgroundPanels(true);
			
			pickedTraits = TraitsPickerDialog.Show(model.CurrentSimDescription, model.MaxTraits, currentTraits, traitChoices, null, true, true, false, true);
			
			CASController.DarkenBackgroundPanels(false);

			// Ends edit and sets traits
			if (pickedTraits != null)
			{
				Responder.Instance.CASModel.RequestSetTraits(pickedTraits, false);
			}
			else
			{
				Responder.Instance.CASModel.RequestSetTraits(new List<ulong>(), false);
			}

			mDoneButton.Enabled = true;
		}
		#endregion

		#endregion

		#region  ----- Favorites sup-part -----

		enum FavoritesControlId : uint
		{
			FavoritesItemThumbnail	= 0x00000020,	// 32
			FavoritesItemText		= 0x00000021,	// 33

            FavoriteFoodButton		= 0x06000000,	// 100663296
			FavoriteFoodWindow		= 0x06000001,	// 100663297
			FavoriteFoodGrid		= 0x06000002,	// 100663298
			FavoriteMusicButton		= 0x06000004,	// 100663300
			FavoriteMusicWindow		= 0x06000005,	// 100663301
			FavoriteMusicGrid		= 0x06000006,	// 100663302
			FavoriteColorButton		= 0x06000008,	// 100663304
			FavoriteColorWindow		= 0x06000009,	// 100663305
			FavoriteColorGrid		= 0x0600000a,	// 100663306
			Randomize				= 0x0600000c	// 100663308
		}

		/// <summary>
		/// Pairs a favorite color with the name used to build its localization key and icon file
		/// names.
		/// </summary>
		public class NameColorPair
		{
			public string mName;
			public Color  mColor;

			public NameColorPair(string name, Color color)
			{
				mName = name;
				mColor = color;
			}
		};

		/// <summary>
		/// Order defines the color index used by the index-based getters, and by
		/// PopulateFavoritesGrid, which loads icon i for entry i. Names must match the localization
		/// keys and icon files built from them.
		/// </summary>
		public static NameColorPair[] kColors =
		{
			new NameColorPair("Blue",		new Color(0x29, 0x42, 0x94)),
			new NameColorPair("Aqua",		new Color(0x00, 0xA2, 0xE0)),
			new NameColorPair("Turquoise",	new Color(0x00, 0x95, 0xB5)),
			new NameColorPair("SpiceBrown",		new Color(0x4c, 0x29, 0x16)),
			new NameColorPair("Green",		new Color(0x02, 0x63, 0x44)),
			new NameColorPair("IrishGreen",	new Color(0x00, 0x7B, 0x59)),
			new NameColorPair("Lime",		new Color(0x43, 0xBD, 0x2C)),
			new NameColorPair("Grey",		new Color(0xB0, 0xB5, 0xB9)),
			new NameColorPair("Orange",		new Color(0xEE, 0x7D, 0x3B)),
			new NameColorPair("Purple",		new Color(0x61, 0x20, 0x7A)),
			new NameColorPair("Spiceberry",		new Color(0x6B, 0x1D, 0x51)),
			new NameColorPair("Violet",		new Color(0x9F, 0x21, 0x84)),
			new NameColorPair("Lilac",		new Color(0x8E, 0x7C, 0xB6)),
			new NameColorPair("Pink",		new Color(0xF8, 0x94, 0xAE)),
			new NameColorPair("HotPink",	new Color(0xE9, 0x39, 0x8E)),
			new NameColorPair("Red",		new Color(0xD6, 0x25, 0x2B)),
			new NameColorPair("White",		new Color(0xFF, 0xFF, 0xFF)),
			new NameColorPair("SeaFoam",	new Color(0x010E, 0x00E6, 0x00DE)),
			new NameColorPair("Yellow",		new Color(0xFF, 0xF7, 0x00)),
			new NameColorPair("Black",		new Color(0x00, 0x00, 0x00))
		};

		/// <summary>
		/// Binds the three favorite buttons to one toggle handler, their popups to a visibility
		/// handler that fills the grid when shown, and each grid to one click handler. It then
		/// draws the buttons and subscribes to FavoritesUpdated.
		/// </summary>
		void InitFavorites()
		{
			mButtonFavoriteFood			= GetChildByID((uint)FavoritesControlId.FavoriteFoodButton, true) as Button;
			mButtonFavoriteFood.Click	+= new UIEventHandler<UIButtonClickEventArgs>(OnFavoritesClick);

			mButtonFavoriteMusic		= GetChildByID((uint)FavoritesControlId.FavoriteMusicButton, true) as Button;
			mButtonFavoriteMusic.Click	+= new UIEventHandler<UIButtonClickEventArgs>(OnFavoritesClick);

			mButtonFavoriteColor		= GetChildByID((uint)FavoritesControlId.FavoriteColorButton, true) as Button;
			mButtonFavoriteColor.Click	+= new UIEventHandler<UIButtonClickEventArgs>(OnFavoritesClick);

			mWindowFavoriteFood				= GetChildByID((uint)FavoritesControlId.FavoriteFoodWindow, true) as Window;
			mWindowFavoriteFood.VisibilityChange += new UIEventHandler<UIVisibilityChangeEventArgs>(OnFavoritesVisibilityChange);

			mWindowFavoriteMusic			= GetChildByID((uint)FavoritesControlId.FavoriteMusicWindow, true) as Window;
			mWindowFavoriteMusic.VisibilityChange += new UIEventHandler<UIVisibilityChangeEventArgs>(OnFavoritesVisibilityChange);

			mWindowFavoriteColor			= GetChildByID((uint)FavoritesControlId.FavoriteColorWindow, true) as Window;
			mWindowFavoriteColor.VisibilityChange += new UIEventHandler<UIVisibilityChangeEventArgs>(OnFavoritesVisibilityChange);

			mGridFavoriteFood				= mWindowFavoriteFood.GetChildByID((uint)FavoritesControlId.FavoriteFoodGrid, true) as ItemGrid;
			mGridFavoriteMusic				= mWindowFavoriteMusic.GetChildByID((uint)FavoritesControlId.FavoriteMusicGrid, true) as ItemGrid;
			mGridFavoriteColor				= mWindowFavoriteColor.GetChildByID((uint)FavoritesControlId.FavoriteColorGrid, true) as ItemGrid;

			mGridFavoriteFood.ItemClicked		+= new ItemGrid.ItemGridItemClickedEventHandler(OnGridItemClicked);
			mGridFavoriteMusic.ItemClicked		+= new ItemGrid.ItemGridItemClickedEventHandler(OnGridItemClicked);
			mGridFavoriteColor.ItemClicked		+= new ItemGrid.ItemGridItemClickedEventHandler(OnGridItemClicked);

			Button mRandomizeFavorites		= GetChildByID((uint)FavoritesControlId.Randomize, true) as Button;
			mRandomizeFavorites.Click		+= new UIEventHandler<UIButtonClickEventArgs>(OnRandomizeFavoritesClick);

			UpdateFavoritesButtons();

			// Add Favorites to the global event system
			Responder.Instance.CASModel.FavoritesUpdated +=new FavoritesUpdatedDelegate(OnFavoritesChanged);

		}

		/// <summary>
		/// Instance wrapper that passes this panel's buttons and the model's current favorites to
		/// the static version.
		/// </summary>
		void UpdateFavoritesButtons()
		{
			ICASModel model = Responder.Instance.CASModel;
			UpdateFavoritesButtons(mButtonFavoriteFood, model.FavoriteFoodType,
								   mButtonFavoriteMusic, model.FavoriteMusicType,
								   mButtonFavoriteColor, model.FavoriteColor, model.IsVegetarian());
		}

		/// <summary>
		/// Static, so any caller can draw its own three favorite buttons. Each valid favorite sets
		/// a tooltip of the form "&lt;label&gt;: &lt;name&gt;" and puts its icon on drawable layer
		/// 1. An invalid food or music, or a color not in kColors, only clears the tooltip and
		/// leaves the icon as it was. Vegetarian sims see the recipe's vegetarian name.
		/// </summary>
		internal static void UpdateFavoritesButtons(Button buttonFavoriteFood, FavoriteFoodType favoriteFood,
													Button buttonFavoriteMusic, FavoriteMusicType favoriteMusic,
													Button buttonFavoriteColor, Color favoriteColor, bool isVegetarian)
		{
			ICASModel model = Responder.Instance.CASModel;
			ILocalizationModel loc = Responder.Instance.LocalizationModel;

			if (favoriteFood != FavoriteFoodType.kInvalidFavoriteFood)
			{
				IRecipe recipe = model.GetRecipe(favoriteFood);

				string foodPrefix = loc.LocalizeString("Ui/Caption/CAS/Favorites:Food") + ": ";
				string favoriteFoodName = isVegetarian ? recipe.GenericVegetarianName : recipe.GenericName;
				buttonFavoriteFood.TooltipText = foodPrefix + favoriteFoodName;

				MultiDrawable multiDrawableButtonFavoriteFood = buttonFavoriteFood.Drawable as MultiDrawable;
				IconDrawable thumbnail = multiDrawableButtonFavoriteFood[1] as IconDrawable;
				thumbnail.Image = GetFavoriteFoodIcon(favoriteFood);

				buttonFavoriteFood.Invalidate();
			}
			else
			{
				buttonFavoriteFood.TooltipText = "";
			}

			if (favoriteMusic != FavoriteMusicType.kInvalidFavoriteMusic)
			{
				string musicPrefix = loc.LocalizeString("Ui/Caption/CAS/Favorites:Music") + ": ";
				string favoriteMusicName = GetFavoriteMusicName(favoriteMusic);
				buttonFavoriteMusic.TooltipText = musicPrefix + favoriteMusicName;

				MultiDrawable multiDrawableButtonFavoriteMusic = buttonFavoriteMusic.Drawable as MultiDrawable;
				IconDrawable thumbnail = multiDrawableButtonFavoriteMusic[1] as IconDrawable;
				thumbnail.Image = GetFavoriteMusicIcon(favoriteMusic);

				buttonFavoriteMusic.Invalidate();
			}
			else
			{
				buttonFavoriteMusic.TooltipText = "";
			}

			// GetColorName returns null for a color that is not in kColors.
			string colorName = GetColorName(favoriteColor);
			if(colorName != null)
			{
				string colorPrefix = loc.LocalizeString("Ui/Caption/CAS/Favorites:Color") + ": ";
				string favoriteColorName = colorName;
				buttonFavoriteColor.TooltipText = colorPrefix + favoriteColorName;

				MultiDrawable multiDrawableButtonFavoriteColor = buttonFavoriteColor.Drawable as MultiDrawable;
				IconDrawable thumbnail = multiDrawableButtonFavoriteColor[1] as IconDrawable;
				thumbnail.Image = GetFavoriteColorIcon(favoriteColor);

				buttonFavoriteColor.Invalidate();
			}
			else
			{
				buttonFavoriteColor.TooltipText = "";
			}
		}

		/// <summary>
		/// Instance wrapper that fills a grid and marks the model's current favorites.
		/// </summary>
		void PopulateFavoritesGrid(ItemGrid grid, Array favoritesList, int startIndex, int endIndex)
		{
			ICASModel model = Responder.Instance.CASModel;
			PopulateFavoritesGrid(grid, favoritesList, startIndex, endIndex,
								  model.FavoriteFoodType, model.FavoriteMusicType, model.FavoriteColor, model.IsVegetarian());
		}

		/// <summary>
		/// Rebuilds a grid from favoritesList entries startIndex up to, but not including,
		/// endIndex. The visible rows and the heights of the grid and its parent are resized to the
		/// entry count. Each entry loads a FavoritesGridItem layout and gets its tooltip and
		/// thumbnail by type: food, music or NameColorPair. The entry equal to the current favorite
		/// becomes the selected item.
		/// </summary>
		internal static void PopulateFavoritesGrid(ItemGrid grid, Array favoritesList, int startIndex, int endIndex, FavoriteFoodType favoriteFood, FavoriteMusicType favoriteMusic, Color favoriteColor, bool isVegetarian)
		{
			grid.Clear();
			grid.ForceCellTooltips = true;

			// The row count rounds up: 20 colors in 5 columns need 4 rows, and 21 need 5. Each row
			// added or removed changes both heights by the cell height plus padding; for example,
			// going from 3 to 4 rows with 40-high cells and padding 4 adds 44.
			uint neededRows = (uint)Math.Ceiling((float)(endIndex - startIndex) / (float)grid.VisibleColumns);
			if (neededRows != grid.VisibleRows)
			{
				WindowBase parent = grid.Parent;
				int rowDelta = (int)(neededRows - grid.VisibleRows);
				grid.VisibleRows = neededRows;
				float extraHeight = rowDelta * (grid.CellArea.y + grid.CellPadding.Height);

				Rect gridSize = grid.Area;
				gridSize.Height += extraHeight;
				grid.Area = gridSize;

				Rect parentSize = parent.Area;
				parentSize.Height += extraHeight;
				parent.Area = parentSize;
			}

			ICASModel model = Responder.Instance.CASModel;

			for (int i = startIndex; i < endIndex; i++)
			{
				Object o = favoritesList.GetValue(i);

				ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("FavoritesGridItem", 0);
				Layout itemLayout = UIManager.LoadLayout(layoutKey);
				Window itemWindow = itemLayout.GetWindowByExportID(1) as Window;
				Window thumbWindow = itemWindow.GetChildByID((uint)FavoritesControlId.FavoritesItemThumbnail, false) as Window;
				ImageDrawable thumbDrawable = thumbWindow.Drawable as ImageDrawable;

				bool isSelected = false;

				if (o is FavoriteFoodType)
				{
					FavoriteFoodType food		= (FavoriteFoodType)o;
					IRecipe recipe				= model.GetRecipe(food);
					if (recipe != null)
					{
						// Vegetarian sims only get recipes that are vegetarian or have a
						// vegetarian alternative, named by the vegetarian form; other recipes are
						// skipped before being added. A food with no recipe is added without a
						// tooltip or thumbnail.
						if (isVegetarian)
						{
							if (!recipe.IsVegetarian && !recipe.HasVegetarianAlternative)
							{
								continue;
							}

							itemWindow.TooltipText = recipe.GenericVegetarianName;
						}
						else
						{
							itemWindow.TooltipText = recipe.GenericName;
						}
						thumbDrawable.Image = GetFavoriteFoodIcon(food);
						isSelected = (food == favoriteFood);
					}
				}
				else if (o is FavoriteMusicType)
				{
					FavoriteMusicType music = (FavoriteMusicType)o;
					itemWindow.TooltipText = GetFavoriteMusicName(music);
					thumbDrawable.Image = GetFavoriteMusicIcon(music);
					isSelected = (music == favoriteMusic);
				}
				else if (o is NameColorPair)
				{
					NameColorPair namePair = o as NameColorPair;
					itemWindow.TooltipText = GetLocalizedColorName(namePair.mName);
					// The icon is taken by list index i, so this matches only when the array is
					// kColors in its own order.
					thumbDrawable.Image = GetFavoriteColorIcon(i);
					// Colors match by ARGB.
					isSelected = (namePair.mColor.ARGB == favoriteColor.ARGB);
				}

				grid.AddItem(new ItemGridCellItem(itemWindow, o));
				if (isSelected)
				{
					// Count - 1 is the index of the item just added.
					grid.SelectedItem = grid.Count - 1;
				}
			}
		}

		/// <summary>
		/// Picks random favorites and sends all three in one RequestRandomFavorites call. With
		/// missingFavoritesOnly, only an invalid food or music, or a color whose ARGB is 0, is
		/// replaced; the others pass through unchanged.
		/// </summary>
		public static void RandomizeAllFavorites(bool missingFavoritesOnly)
		{
			ICASModel model = Responder.Instance.CASModel;

			Random rnd = new Random();
			FavoriteFoodType food = model.FavoriteFoodType;
			if (!missingFavoritesOnly || food == FavoriteFoodType.kInvalidFavoriteFood)
			{
                Array foodValues = GetInstalledFavoriteFoodList();
                // Next(1, Length) never picks index 0 of the installed list. Vegetarian sims
                // reroll until the recipe is vegetarian or has a vegetarian alternative.
                food = (FavoriteFoodType)foodValues.GetValue(rnd.Next(1, foodValues.Length));
                if (model.IsVegetarian())
				{
					IRecipe recipe = model.GetRecipe(food);
					while (!recipe.IsVegetarian && !recipe.HasVegetarianAlternative)
					{
                        food = (FavoriteFoodType)foodValues.GetValue(rnd.Next(1, foodValues.Length));
						recipe = model.GetRecipe(food);
					}

				}
			}

			FavoriteMusicType music = model.FavoriteMusicType;
			if (!missingFavoritesOnly || music == FavoriteMusicType.kInvalidFavoriteMusic)
			{
                Array musicValues = GetInstalledFavoriteMusicList();
                // Starting at Country makes the loop run at least once, and it keeps drawing until
                // the result is not Country. Index 0 is never drawn here either.
                music = FavoriteMusicType.Country;
				while (music == FavoriteMusicType.Country)
				{
                    music = (FavoriteMusicType)musicValues.GetValue(rnd.Next(1, musicValues.Length));
				}
			}

			Color favoriteColor = model.FavoriteColor;
			if (!missingFavoritesOnly || favoriteColor.ARGB == 0)
			{
				// Remember we clamped rnd.Next so out-of-bounds isn't an issue here.
				favoriteColor = kColors[rnd.Next(0, kColors.Length)].mColor;
			}

			model.RequestRandomFavorites(food, music, favoriteColor);
		}

		/// <summary>
		/// Any favorites change redraws all three buttons from the model.
		/// </summary>
		void OnFavoritesChanged(FavoriteMusicType music, FavoriteFoodType food, Color color)
		{
			UpdateFavoritesButtons();
		}

        /// <summary>
        /// Filters the FavoriteMusicType values, in enum order, to those the model reports as
        /// installed. The result backs the music grid and randomization.
        /// </summary>
        public static Array GetInstalledFavoriteMusicList()
        {
            Array musicValues = Enum.GetValues(typeof(FavoriteMusicType));
            List<FavoriteMusicType> installed = new List<FavoriteMusicType>();
            for (int i = 0; i < musicValues.Length; i++)
            {
                FavoriteMusicType music = (FavoriteMusicType)musicValues.GetValue(i);
				if (Responder.Instance.CASModel.IsMusicTypeInstalled(music))
				{
					installed.Add(music);
				}
            }

            return installed.ToArray();
        }

        /// <summary>
        /// Filters the FavoriteFoodType values to those the model has a recipe for, leaving out
        /// MexicanVeg and MexicanVegFries in every case.
        /// </summary>
        public static Array GetInstalledFavoriteFoodList()
        {
            Array foodValues = Enum.GetValues(typeof(FavoriteFoodType));
            List<FavoriteFoodType> installed = new List<FavoriteFoodType>();
            for (int i = 0; i < foodValues.Length; i++)
            {
                FavoriteFoodType food = (FavoriteFoodType)foodValues.GetValue(i);
                if (food == FavoriteFoodType.MexicanVeg ||
                    food == FavoriteFoodType.MexicanVegFries)
                {
                    continue;
                }

				if (Responder.Instance.CASModel.GetRecipe(food) != null)
				{
					installed.Add(food);
				}
            }

            return installed.ToArray();
        }

		/// <summary>
		/// Returns the localized station name, or the localized none text for an invalid value. The
		/// key is the enum name appended to a prefix; for example, Jazz gives
		/// "Gameplay/Excel/Stereo/Stations:Jazz".
		/// </summary>
		public static string GetFavoriteMusic(FavoriteMusicType music)
		{
			if (music == FavoriteMusicType.kInvalidFavoriteMusic)
            {
                return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Favorites:None");
            }

			return Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/Stereo/Stations:" + music.ToString());
		}

		/// <summary>
		/// Returns the localized recipe name by enum name, or the none text for an invalid food.
		/// </summary>
		public static string GetFavoriteFood(FavoriteFoodType food)
		{
			if (food == FavoriteFoodType.kInvalidFavoriteFood)
            {
                return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Favorites:None");
            }

			return Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/RecipeMasterList/Data:" + food.ToString());
		}

		/// <summary>
		/// Looks the color up by exact ARGB; no match gives the none text.
		/// </summary>
		public static string GetFavoriteColor(Color color)
		{
			for (int i = 0; i < kColors.Length; ++i)
			{
				if (color.ARGB == kColors[i].mColor.ARGB)
				{
					return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Favorites/Color:" + kColors[i].mName);
				}
			}

			return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Favorites:None");
		}

		public static UIImage GetFavoriteMusicIcon(FavoriteMusicType music)
		{
			string imgName = GetFavoriteMusicPngName(music);
			return GetMusicIcon(imgName, music);
		}

		/// <summary>
		/// Small icon names follow the same split as GetFavoriteMusicPngName: the listed stations
		/// get the cas_favorites prefix and _s_r2, and the others get the cas_favs prefix and _s.
		/// </summary>
		public static UIImage GetFavoriteMusicSmallIcon(FavoriteMusicType music)
		{
			string imgName;
			switch (music)
			{
				case FavoriteMusicType.Blues:
				case FavoriteMusicType.Classical:
				case FavoriteMusicType.Country:
				case FavoriteMusicType.Dance:
				case FavoriteMusicType.Grunge:
				case FavoriteMusicType.HipHop:
				case FavoriteMusicType.Jazz:
				case FavoriteMusicType.Metal:
				case FavoriteMusicType.Pop:
				case FavoriteMusicType.Rap:
				case FavoriteMusicType.Rock:
				case FavoriteMusicType.Techno:
				case FavoriteMusicType.World:
					imgName = "cas_favorites_music_i_" + music.ToString() + "_s_r2";
					break;
				default:
					imgName = "cas_favs_music_i_" + music.ToString() + "_s";
					break;
            }
			return GetMusicIcon(imgName, music);
		}

		/// <summary>
		/// Icon keys combine the file name with a group ID derived from the product version that
		/// supplies the station.
		/// </summary>
		static UIImage GetMusicIcon(string imageFileName, FavoriteMusicType music)
		{
			ProductVersion version = Responder.Instance.GetProductVersionForStereoStation(music);
			uint groupId = ResourceUtils.ProductVersionToGroupId(version);

			ResourceKey imgKey = ResourceKey.CreatePNGKey(imageFileName, groupId);
			return UIManager.LoadUIImage(imgKey);
		}

		/// <summary>
		/// Food icons load with group 0.
		/// </summary>
		public static UIImage GetFavoriteFoodIcon(FavoriteFoodType food)
		{
			string imgName = GetFavoriteFoodPngName(food);
			ResourceKey imgKey = ResourceKey.CreatePNGKey(imgName, 0);
			return UIManager.LoadUIImage(imgKey);
		}

		public static UIImage GetFavoriteFoodSmallIcon(FavoriteFoodType food)
		{
			string imgName = "cas_favorites_food_i_" + food.ToString() + "_s_r2";
			ResourceKey imgKey = ResourceKey.CreatePNGKey(imgName, 0);
			return UIManager.LoadUIImage(imgKey);
		}

		public static int GetNumberOfFavoriteColors()
		{
			return kColors.Length;
		}


		/// <summary>
		/// The index must be between 0 and kColors.Length - 1; no range check is made here.
		/// </summary>
		public static string GetFavoriteColorNameByIndex(int index)
		{
			return kColors[index].mName;
		}

		public static Color GetFavoriteColorByIndex(int index)
		{
			return kColors[index].mColor;
		}

		/// <summary>
		/// A color not in the table falls back to the blue file name.
		/// </summary>
		public static string GetFavoriteColorPngName(Color color)
		{
			for (int i = 0; i < kColors.Length; ++i)
			{
				if (color.ARGB == kColors[i].mColor.ARGB)
				{
					return "cas_favorites_color_i_" + kColors[i].mName + "_r2";
				}
			}

			return "cas_favorites_color_i_blue_r2";
		}

		public static string GetFavoriteFoodPngName(FavoriteFoodType foodType)
		{
			if (foodType == FavoriteFoodType.kInvalidFavoriteFood)
			{
                foodType = FavoriteFoodType.Taffle;  // Show taffle as the icon.
			}

			return "cas_favorites_food_i_" + foodType.ToString() + "_r2";
		}

		/// <summary>
		/// The thirteen listed stations use the form cas_favorites_music_i_&lt;name&gt;_r2, and any
		/// other value uses cas_favs_music_i_&lt;name&gt;; for example, Jazz gives
		/// cas_favorites_music_i_Jazz_r2.
		/// </summary>
		public static string GetFavoriteMusicPngName(FavoriteMusicType music)
		{
			if (music == FavoriteMusicType.kInvalidFavoriteMusic)
			{
                music = FavoriteMusicType.Bagpipes; // Show bagpipes as the default icon.
			}

			switch (music)
			{
				case FavoriteMusicType.Blues:
				case FavoriteMusicType.Classical:
				case FavoriteMusicType.Country:
				case FavoriteMusicType.Dance:
				case FavoriteMusicType.Grunge:
				case FavoriteMusicType.HipHop:
				case FavoriteMusicType.Jazz:
				case FavoriteMusicType.Metal:
				case FavoriteMusicType.Pop:
				case FavoriteMusicType.Rap:
				case FavoriteMusicType.Rock:
				case FavoriteMusicType.Techno:
				case FavoriteMusicType.World:
					return "cas_favorites_music_i_" + music.ToString() + "_r2";
				default:
					return "cas_favs_music_i_" + music.ToString();
			}

		}

		public static UIImage GetFavoriteColorIcon(Color color)
		{
			return GetFavoriteColorIcon(color, true);
		}

		/// <summary>
		/// Finds the color's kColors index by ARGB and loads its large or small icon. A color not
		/// in the table gives null.
		/// </summary>
		public static UIImage GetFavoriteColorIcon(Color color, bool bLarge)
		{
			int idx = -1;
			for (int i = 0; i < kColors.Length; ++i)
			{
				if (color.ARGB == kColors[i].mColor.ARGB)
				{
					idx = i;
					break;
				}
			}

			if (idx != -1)
			{
				if (bLarge)
				{
					return GetFavoriteColorIcon(idx);
				}

				return GetFavoriteColorSmallIcon(idx);
			}

			return null;
		}

		public static UIImage GetFavoriteColorIcon(int index)
		{
			string imgName = "cas_favorites_color_i_" + kColors[index].mName + "_r2";
			ResourceKey imgKey = ResourceKey.CreatePNGKey(imgName, 0);
			return UIManager.LoadUIImage(imgKey);
		}

		public static UIImage GetFavoriteColorSmallIcon(int index)
		{
			string imgName = "cas_favorites_color_i_" + kColors[index].mName + "_s_r2";
			ResourceKey imgKey = ResourceKey.CreatePNGKey(imgName, 0);
			return UIManager.LoadUIImage(imgKey);
		}

		/// <summary>
		/// Matches with Color equality, not by ARGB as the other lookups here do. Returns null when
		/// the color is not in kColors, which UpdateFavoritesButtons treats as no favorite.
		/// </summary>
		internal static string GetColorName(Color c)
		{
			foreach (NameColorPair nameColor in CASCharacter.kColors)
			{
				if (c == nameColor.mColor)
				{
					return CASCharacter.GetLocalizedColorName(nameColor.mName);
				}
			}

			return null;
		}

		internal static string GetLocalizedColorName(string color)
		{
			return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Favorites/Color:" + color);
		}

		internal static string GetFavoriteFoodName(FavoriteFoodType food)
		{
			if (food == FavoriteFoodType.kInvalidFavoriteFood)
			{
                return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Favorites:None");
			}

            return Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/RecipeMasterList/Data:" + food.ToString());
		}

		internal static string GetFavoriteMusicName(FavoriteMusicType music)
		{
			if (music == FavoriteMusicType.kInvalidFavoriteMusic)
			{
				return Responder.Instance.LocalizationModel.LocalizeString("Ui/Caption/CAS/Favorites:None");
			}

			return Responder.Instance.LocalizationModel.LocalizeString("Gameplay/Excel/Stereo/Stations:" + music.ToString() );
		}

		Button mButtonFavoriteFood = null;
		Button mButtonFavoriteMusic = null;
		Button mButtonFavoriteColor = null;

		Window mWindowFavoriteFood = null;
		Window mWindowFavoriteMusic = null;
		Window mWindowFavoriteColor = null;

		ItemGrid mGridFavoriteFood = null;
		ItemGrid mGridFavoriteMusic = null;
		ItemGrid mGridFavoriteColor = null;

		/// <summary>
		/// One stopwatch for all three popups, timing how long the cursor has been outside the open
		/// popup.
		/// </summary>
		StopWatch mFavoritesStopwatch = StopWatch.Create(StopWatch.TickStyles.Seconds | StopWatch.TickStyles.Ticks);

		/// <summary>
		/// A favorite button toggles its own popup and closes the other two. Example: with the food
		/// popup open, clicking food closes it, while clicking music closes food and opens music.
		/// </summary>
		void OnFavoritesClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			mWindowFavoriteFood.Visible     = (sender.ID == (uint)FavoritesControlId.FavoriteFoodButton) && !mWindowFavoriteFood.Visible;
			mWindowFavoriteMusic.Visible     = (sender.ID == (uint)FavoritesControlId.FavoriteMusicButton) && !mWindowFavoriteMusic.Visible;
			mWindowFavoriteColor.Visible     = (sender.ID == (uint)FavoritesControlId.FavoriteColorButton) && !mWindowFavoriteColor.Visible;
		}

		/// <summary>
		/// Showing a popup starts its per-tick hover check and refills its grid, so the selection
		/// matches the current favorite. Hiding the popup stops the check.
		/// </summary>
		void OnFavoritesVisibilityChange(WindowBase sender, UIVisibilityChangeEventArgs args)
		{
			if (args.Visible)
			{
				// Tick is added on each show and removed on each hide.
				sender.Tick += new UIEventHandler<UIEventArgs>(OnFavoritesVisibilityTick);

				switch ((FavoritesControlId)sender.ID)
				{
				case FavoritesControlId.FavoriteFoodWindow:
					{
                        Array popList = GetInstalledFavoriteFoodList();
                        PopulateFavoritesGrid(mGridFavoriteFood, popList, 0, popList.Length);
					}
					break;

				case FavoritesControlId.FavoriteMusicWindow:
					{
                        Array popList = GetInstalledFavoriteMusicList();
                        PopulateFavoritesGrid(mGridFavoriteMusic, popList, 0, popList.Length);
					}
					break;

				case FavoritesControlId.FavoriteColorWindow:
					{
						PopulateFavoritesGrid(mGridFavoriteColor, kColors, 0, kColors.Length);
					}
					break;

				default:
					break;
				}
			}
			else
			{
				sender.Tick -= new UIEventHandler<UIEventArgs>(OnFavoritesVisibilityTick);
			}
		}

		/// <summary>
		/// Each tick, a cursor inside the popup stops the timer; outside, the timer starts if it is
		/// not already running, so the delay counts from when the cursor left. After more than
		/// kFavoritesVisibilityDelay seconds outside, the popup hides and the timer stops. The
		/// cursor is mapped into the parent's space to compare it with the popup's Area.
		/// </summary>
		void OnFavoritesVisibilityTick(WindowBase sender, UIEventArgs args)
		{
			Vector2 pos = UIManager.GetCursorPosition();
			pos = sender.Parent.ScreenToWindow(pos);
			if (sender.Area.Contains(pos))
			{
				mFavoritesStopwatch.Stop();
			}
			else
			{
				if (!mFavoritesStopwatch.IsRunning())
				{
					mFavoritesStopwatch.Restart();
				}
			}

			if (mFavoritesStopwatch.IsRunning() && mFavoritesStopwatch.GetElapsedTimeFloat() > kFavoritesVisibilityDelay)
            {
                sender.Visible = false;
				mFavoritesStopwatch.Stop();
            }
		}

		/// <summary>
		/// The tag's type picks which favorite to set and which popup to close. The buttons are
		/// redrawn here right away, and a click sound plays for every item.
		/// </summary>
		void OnGridItemClicked(ItemGrid sender, ItemGridCellClickEvent eventArgs)
		{
			ICASModel model = Responder.Instance.CASModel;

			if (eventArgs.mTag is FavoriteFoodType)
			{
				model.RequestSetFavoriteFood((FavoriteFoodType)eventArgs.mTag);
				mWindowFavoriteFood.Visible = false;
			}
			else if (eventArgs.mTag is FavoriteMusicType)
			{
				model.RequestSetFavoriteMusic((FavoriteMusicType)eventArgs.mTag);
				mWindowFavoriteMusic.Visible = false;
			}
			else if (eventArgs.mTag is NameColorPair)
			{
				model.RequestSetFavoriteColor((eventArgs.mTag as NameColorPair).mColor);
				mWindowFavoriteColor.Visible = false;
			}

			UpdateFavoritesButtons();
			Audio.StartSound("ui_tertiary_button");
		}

		/// <summary>
		/// Replaces all three favorites, not only the missing ones.
		/// </summary>
		void OnRandomizeFavoritesClick(WindowBase sender, UIButtonClickEventArgs args)
		{
			RandomizeAllFavorites(false);
		}
		#endregion
	}
}
