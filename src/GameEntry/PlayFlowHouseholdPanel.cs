/*
 * Drives a game-entry panel that shows the chosen household and lot: thumbnails, name, address,
 * remaining funds and a difficulty meter. Load creates the layout and stores its root window as a
 * static singleton. Init looks up the child controls by ID, and the public Set methods fill them
 * through private helpers. Those helpers cache the current thumbnail resource keys, so an
 * unchanged ID does not reload its image. ResetState, which also runs when the panel is hidden,
 * returns everything to blank placeholders. The Create*ImageHide methods hand out thumbnails for
 * PlayFlowZoop, and the info button forwards to the in-world flow unless a household zoop is
 * running.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
	internal class PlayFlowHouseholdPanel : Window
	{
		/// <summary>
		/// Child control IDs as exported in the layout; Init resolves each one with GetChildByID.
		/// </summary>
		enum ControlIDs : uint
		{
			HouseholdThumbnail = 0xAD001U,
			LotThumbnail = 0xAD002U,
			HouseholdName = 0xAD101U,
			LotAddress = 0xAD102U,
			HouseholdFunds = 0xAD103U,
			HouseholdDifficulty = 0xAD104U,
			BlankHousehold = 0xAD202U,
			BlankLot = 0xAD203U,
			InfoButton = 0xAD204U,
			Difficulty = 0xF112A90U
		}

		private Window mHouseholdThumbnail;
		private WindowBase mBlankhousehold;
		private WindowBase mBlankLot;
		private Window mLotThumbnail;
		private Text mHouseholdName;
		private Text mLotAddress;
		private Text mHouseholdFundsLabel;
		private DifficultyMeter mHouseholdDifficulty;
		private Button mInfoButton;
		private Window mDifficultyWindow;

		private string mCaptionLooking;

		/// <summary>
		/// Last funds value passed to SetHouseholdInfo, kept so SetLotCost can redraw the funds
		/// label as funds minus lot cost without the caller sending the funds again.
		/// </summary>
		private int mHouseholdFunds;
		private int mLotCost;

		/// <summary>
		/// Keys of the thumbnails currently loaded. New keys are compared against these so the same
		/// image is not reloaded, and resetting them to invalid forces the next load.
		/// </summary>
		private ResourceKey mHouseholdKey = ResourceKey.kInvalidResourceKey;
		private ResourceKey mLotKey = ResourceKey.kInvalidResourceKey;
		/// <summary>
		/// Last lot ID passed through SetLotId. All bits set means none, the same value the
		/// thumbnail helpers treat as no ID.
		/// </summary>
		private ulong mCurrLotId = 0xFFFFFFFFFFFFFFFFL;

		private static Layout sPlayFlowHouseholdPanelLayout;
		private static PlayFlowHouseholdPanel gSingleton;

		public PlayFlowHouseholdPanel(uint winHandle)
			: base(winHandle)
		{
			// Starts hidden; Load hides it again after lookup, and Show controls it after that.
			Visible = false;
		}

		public override void Init()
		{
			mHouseholdThumbnail = GetChildByID((uint)ControlIDs.HouseholdThumbnail, true) as Window;
			mLotThumbnail = GetChildByID((uint)ControlIDs.LotThumbnail, true) as Window;
			mHouseholdName = GetChildByID((uint)ControlIDs.HouseholdName, true) as Text;
			mLotAddress = GetChildByID((uint)ControlIDs.LotAddress, true) as Text;
			mHouseholdFundsLabel = GetChildByID((uint)ControlIDs.HouseholdFunds, true) as Text;
			mHouseholdDifficulty = GetChildByID((uint)ControlIDs.HouseholdDifficulty, true) as DifficultyMeter;
			mBlankhousehold = GetChildByID((uint)ControlIDs.BlankHousehold, true);
			mBlankLot = GetChildByID((uint)ControlIDs.BlankLot, true);
			mInfoButton = GetChildByID((uint)ControlIDs.InfoButton, true) as Button;
			mDifficultyWindow = GetChildByID((uint)ControlIDs.Difficulty, true) as Window;

			ILocalizationModel localModel = Responder.Instance.LocalizationModel;
			// Shown in the address label when SetLotInfo receives a null address.
			mCaptionLooking = localModel.LocalizeString("Ui/Caption/GameEntry/PlayFlow/Panel:LookingForHome");

			mInfoButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnInfoClicked);

			// ResetState touches every control looked up above, so they must all exist in the
			// layout.
			ResetState();
		}

		public override void Dispose()
		{
 			base.Dispose();
		}

		public static PlayFlowHouseholdPanel Singleton
		{
			get
			{
				return gSingleton;
			}
		}

		/// <summary>
		/// Loads the layout into the game-entry category and takes export ID 1 as the root. That
		/// root must be a PlayFlowHouseholdPanel; otherwise gSingleton is null and setting Visible
		/// on it fails.
		/// </summary>
		internal static PlayFlowHouseholdPanel Load()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("PlayFlowHouseholdPanel", 0);

			sPlayFlowHouseholdPanelLayout = UIManager.LoadLayoutAndAddToWindow(layoutKey, UICategory.GameEntry);

			WindowBase root = sPlayFlowHouseholdPanelLayout.GetWindowByExportID(1);
			gSingleton = root as PlayFlowHouseholdPanel;
			gSingleton.Visible = false;

			return gSingleton;
		}

		/// <summary>
		/// Clears the singleton before shutting down and disposing the layout, so Singleton returns
		/// null from then on. A second call does nothing because both references are null-checked.
		/// </summary>
		internal static void Unload()
		{
			if (gSingleton != null)
			{
				gSingleton.Visible = false;
				gSingleton = null;
			}

			if (sPlayFlowHouseholdPanelLayout != null)
			{
				sPlayFlowHouseholdPanelLayout.Shutdown();
				sPlayFlowHouseholdPanelLayout.Dispose();
				sPlayFlowHouseholdPanelLayout = null;
			}
		}

		public void Show(bool show)
		{
			Visible = show;

			if (mDifficultyWindow != null)
			{
				// The difficulty window is visible only while the panel is shown and the current
				// world is not a university world.
				mDifficultyWindow.Visible = show && !GameUtils.IsUniversityWorld();
			}

			if (!show)
			{
				// Hiding always wipes the displayed household and lot, so callers must set them
				// again after the next Show(true).
				ResetState();
			}
		}

		public void ResetState()
		{
			mHouseholdThumbnail.Visible = false;
			mBlankhousehold.Visible = true;

			mLotThumbnail.Visible = false;
			mBlankLot.Visible = true;

			mHouseholdName.Visible = false;
			mLotAddress.Visible = false;
			mHouseholdFundsLabel.Visible = false;
			mHouseholdDifficulty.Visible = false;
			mInfoButton.Visible = false;

			// Invalidating the cached keys makes the next thumbnail call reload, even for the same
			// ID.
			mHouseholdKey = ResourceKey.kInvalidResourceKey;
			mLotKey = ResourceKey.kInvalidResourceKey;
			mCurrLotId = 0xFFFFFFFFFFFFFFFFL;

			// mHouseholdFunds is kept, so a later SetLotCost still subtracts from the last funds
			// value.
			mLotCost = 0;
		}

		public void SetHouseholdLot(ulong householdId, ulong lotId, string householdName, string lotAddress,
			int householdFunds, int householdDifficulty, int lotCost)
		{
			// SetLotCost runs after SetHouseholdInfo, so the funds label ends up showing the new
			// funds minus the new lot cost; funds 20000 with lot cost 15000 shows 5000 formatted
			// as money.
			SetHouseholdThumbnail(householdId, true);
			SetLotThumbnail(lotId, true);

			SetHouseholdInfo(householdName, householdFunds, householdDifficulty);
			SetLotCost(lotCost);
			SetLotInfo(lotAddress);
			SetLotId(lotId);
		}

		public void SetHouseholdInfo(ulong householdId, string householdName, int householdFunds, int householdDifficulty)
		{
			SetHouseholdThumbnail(householdId, true);
			// Uses the lot cost already stored, so the funds shown are householdFunds minus the
			// current lot's cost.
			SetHouseholdInfo(householdName, householdFunds, householdDifficulty);
		}

		public void SetLotInfo(ulong lotId, string lotAddress, int lotCost)
		{
			SetLotThumbnail(lotId, true);

			// Setting the cost rewrites the funds label as the stored funds minus this cost.
			SetLotInfo(lotAddress);
			SetLotId(lotId);
			SetLotCost(lotCost);
		}

		public void ShowInfoButton(bool visible)
		{
			mInfoButton.Visible = visible;
		}

		public Rect HouseholdIconArea
		{
			get
			{
				// Converts the thumbnail's area from its parent's coordinates to screen
				// coordinates, the form PlayFlowZoop.Zoop takes for its rectangles. Returns
				// Rect.Empty if the thumbnail was not found.
				Rect area = Rect.Empty;

				if (mHouseholdThumbnail != null)
				{
					WindowBase parent = mHouseholdThumbnail.Parent;
					Vector2 p0 = parent.WindowToScreen(mHouseholdThumbnail.Area.TopLeft);
					Vector2 p1 = parent.WindowToScreen(mHouseholdThumbnail.Area.BottomRight);
					area = new Rect(p0, p1);
				}

				return area;
			}
		}

		public Rect LotIconArea
		{
			get
			{
				// Same conversion as HouseholdIconArea, applied to the lot thumbnail.
				Rect area = Rect.Empty;

				if (mLotThumbnail != null)
				{
					WindowBase parent = mLotThumbnail.Parent;
					Vector2 p0 = parent.WindowToScreen(mLotThumbnail.Area.TopLeft);
					Vector2 p1 = parent.WindowToScreen(mLotThumbnail.Area.BottomRight);
					area = new Rect(p0, p1);
				}

				return area;
			}
		}

		/// <summary>
		/// Loads the household thumbnail without showing it, then invalidates the cached key. A
		/// later SetHouseholdInfo with the same ID then loads and shows it instead of treating it
		/// as unchanged.
		/// </summary>
		public UIImage CreateHouseholdImageHide(ulong householdId)
		{
			UIImage household = SetHouseholdThumbnail(householdId, false);
			mHouseholdKey = ResourceKey.kInvalidResourceKey;

			return household;
		}

		/// <summary>
		/// SetLotThumbnail returns null when the lot key matches the cached one, so this returns an
		/// image only when the ID differs from the lot currently loaded. The key is then
		/// invalidated, as in the household version.
		/// </summary>
		public UIImage CreateLotImageHide(ulong lotId)
		{
			UIImage lot = SetLotThumbnail(lotId, false);
			mLotKey = ResourceKey.kInvalidResourceKey;

			return lot;
		}

		public bool IsShowingSelectedID(ulong householdId)
		{
			// Builds the key the same way SetHouseholdThumbnail does. It matches only when that
			// household's thumbnail is the loaded one and both the panel and the thumbnail are
			// visible.
			ResourceKey key = new ResourceKey(householdId, 0xB3A415E, 0);

			return ((key == mHouseholdKey) && (Visible) && (mHouseholdThumbnail.Visible));
		}

		private UIImage SetHouseholdThumbnail(ulong householdId, bool show)
		{
			// An all-ones ID means no household and falls through to the blank placeholder.
			if ((mHouseholdThumbnail != null) && (householdId != 0xFFFFFFFFFFFFFFFFL))
			{
				ImageDrawable image = mHouseholdThumbnail.Drawable as ImageDrawable;
				if (image != null)
				{
					ResourceKey key = new ResourceKey(householdId, 0xB3A415E, 0);
					// When the key matches the cached one, visibility is left as is and the
					// already loaded image is returned.
					if (key != mHouseholdKey)
					{
						mHouseholdThumbnail.Visible = show;
						mHouseholdKey = key;

						ThumbnailKey tkey = new ThumbnailKey(key, ThumbnailSize.Large);
						image.Image = UIManager.GetThumbnailImage(tkey);
						mHouseholdThumbnail.Invalidate();
						// The placeholder is hidden even when show is false, so after a hidden
						// load neither the image nor the placeholder is visible.
						mBlankhousehold.Visible = false;
					}

					return image.Image;
				}
			}

			mHouseholdThumbnail.Visible = false;
			mBlankhousehold.Visible = true;
			mHouseholdKey = ResourceKey.kInvalidResourceKey;

			return null;
		}

		private UIImage SetLotThumbnail(ulong lotId, bool show)
		{
			if (mLotThumbnail != null)
			{
				ImageDrawable image = mLotThumbnail.Drawable as ImageDrawable;
				if (image != null)
				{
					// An all-ones ID clears the image and shows the placeholder. Any other ID
					// whose key equals the cached one returns null and changes nothing.
					if (lotId != 0xFFFFFFFFFFFFFFFFL)
					{
						ResourceKey key = new ResourceKey(lotId, 0x436FEE4C, 0);
						if (key != mLotKey)
						{
							mLotKey = key;

							ThumbnailKey tkey = new ThumbnailKey(key, ThumbnailSize.Large);
							image.Image = UIManager.GetThumbnailImage(tkey);
							mLotThumbnail.Visible = show;
							// Placeholder visibility is the opposite of show, whereas the
							// household helper always hides its placeholder.
							mBlankLot.Visible = !show;
							mLotThumbnail.Invalidate();
							
							return image.Image;
						}
					}
					else
					{
						image.Image = null;
						mLotThumbnail.Visible = false;
						mBlankLot.Visible = true;
						mLotKey = ResourceKey.kInvalidResourceKey;
					}
				}
			}

			return null;
		}

		private void SetHouseholdInfo(string householdName, int householdFunds, int householdDifficulty)
		{
			if (householdName != null)
			{
				mHouseholdName.Caption = householdName;
				UIUtils.TooltipEllipsisTextIfNecessary(mHouseholdName);

				mHouseholdFunds = householdFunds;
				// Displays funds minus the lot cost stored at this moment; SetLotCost later
				// recomputes the same difference.
				mHouseholdFundsLabel.Caption = UIUtils.FormatMoney(mHouseholdFunds - mLotCost);

				mHouseholdDifficulty.SetDifficulty(householdDifficulty);

				mHouseholdName.Visible = true;
				mHouseholdFundsLabel.Visible = true;
				mHouseholdDifficulty.Visible = true;
			}
			else
			{
				// A null name hides the name, funds and difficulty, but the stored funds value is
				// kept.
				mHouseholdName.Visible = false;
				mHouseholdFundsLabel.Visible = false;
				mHouseholdDifficulty.Visible = false;
			}
		}

		private void SetLotInfo(string lotAddress)
		{
			if (lotAddress != null)
			{
				mLotAddress.Caption = lotAddress;
			}
			else
			{
				mLotAddress.Caption = mCaptionLooking;
			}

			// The address label is always shown, using the looking-for-home caption when no
			// address is given.
			mLotAddress.Visible = true;
		}

		private void SetLotId(ulong lotId)
		{
			mCurrLotId = lotId;
		}

		private void SetLotCost(int lotCost)
		{
			mLotCost = lotCost;
			mHouseholdFundsLabel.Caption = UIUtils.FormatMoney(mHouseholdFunds - mLotCost);
		}

		private void OnInfoClicked(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Ignored while a household zoop is in progress, or when the controller or an in-world
			// flow of the expected type is absent.
			if ((PlayFlowController.Singleton != null) && (!PlayFlowController.Singleton.IsHouseholdZooping))
			{
				PlayFlowInWorldFlow flow = PlayFlowController.Singleton.InWorldFlow as PlayFlowInWorldFlow;
				if (flow != null)
				{
					flow.ShowActiveHouseholdInfo();
				}
			}
		}
	}
}
