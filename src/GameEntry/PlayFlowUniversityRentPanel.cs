/*
 * Confirmation window for renting a university lot. Load only adds the layout; the window
 * registers itself as Singleton in Init, wires its rent, cancel and zoom buttons, and starts
 * hidden. Show fills the window from a lot's bin info and the given funds, asks the play-flow
 * model for the rent price, and enables Rent only when the funds cover it or the bin model reports
 * free real estate. Rent and Cancel both hide the window and report to the university travel flow,
 * passing the lot or null. Zoom hides the window while the controller zooms onto the lot and shows
 * it again when the zoom completes.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.GameEntry
{
	public class PlayFlowUniversityRentPanel : Window
	{
		public PlayFlowUniversityRentPanel(uint winHandle)
			: base(winHandle)
		{
			
		}

		#region Overrides
		public override void Init()
		{
			// Set before base.Init, so Singleton is available once the layout creates the window;
			// Load itself never holds the instance.
			sSingleton = this;

			base.Init();

			mLotThumbnail = GetChildByID((uint)ControlIDs.LotThumbnail, true) as Window;
			mPurchaseButton = GetChildByID((uint)ControlIDs.PurchaseButton, true) as Button;
			mCancelButton = GetChildByID((uint)ControlIDs.CancelButton, true) as Button;
			mZoomLot = GetChildByID((uint)ControlIDs.LotZoomButton, true) as Button;
			mZoomLot.Click += new UIEventHandler<UIButtonClickEventArgs>(OnZoomClick);
			mAvailableFunds = GetChildByID((uint)ControlIDs.AvailableFunds, true) as Text;
			mSinglePrice = GetChildByID((uint)ControlIDs.SinglePrice, true) as Text;
			mLotAddress = GetChildByID((uint)ControlIDs.LotAddress, true) as Text;
			mLotName = GetChildByID((uint)ControlIDs.LotName, true) as Text;
			mLotSize = GetChildByID((uint)ControlIDs.LotSize, true) as Text;

			mPurchaseButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnRentClick);
			mCancelButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelClick);

			// Rent stays disabled and the funds text stays hidden until Show supplies a lot.
			mPurchaseButton.Enabled = false;
			mAvailableFunds.Visible = false;

			Visible = false;
		}

		public override void Dispose()
		{
			// Unload also clears sSingleton, so either path leaves Singleton null.
			sSingleton = null;
			base.Dispose();
		}
		#endregion

		private enum ControlIDs : uint
		{
			LotThumbnail			= 0xBFF001u,
			PurchaseButton			= 0xBFF103u,
			CancelButton			= 0xBFF104u,
			AvailableFunds			= 0xBFF203u,
			SinglePrice				= 0x0E7D6920,
			LotAddress				= 0xBFF301u,
			LotName				= 0xBFF302u,
			LotSize					= 0xBFF304u,
			LotZoomButton			= 0xBFF401u,		
		}

		private const int kWinExportID = 696969;
		protected const string kLayoutName = "PlayFlowUniversityConfirmRent";

		private const uint kUnaffordableColor = 0xFFAA2C2E;

		/// <summary>
		/// Created by Load; Unload shuts it down, disposes it and clears it.
		/// </summary>
		private static Layout sLayout;
		private static PlayFlowUniversityRentPanel sSingleton;

		/// <summary>
		/// Null when no lot is shown; Rent does nothing while it is null.
		/// </summary>
		private UIBinInfo mLotInfo;
		/// <summary>
		/// Filled through ref by the model call in UpdateInfo and compared against mFunds to decide
		/// whether Rent is enabled.
		/// </summary>
		private int mRentPrice;
		private int mFunds;
		private Window mLotThumbnail;
		private Button mPurchaseButton;
		private Button mCancelButton;
		private Button mZoomLot;
		private Text mAvailableFunds;
		private Text mSinglePrice;
		private Text mLotAddress;
		private Text mLotName;
		private Text mLotSize;

		internal static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("PlayFlowUniversityRentPanel", 0);
			sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.GameEntry);
		}

		internal static void Unload()
		{
			sSingleton = null;
			if (sLayout != null)
			{
				sLayout.Shutdown();
				sLayout.Dispose();
				sLayout = null;
			}
		}

		internal static PlayFlowUniversityRentPanel Singleton
		{
			get
			{
				return sSingleton;
			}
		}

		internal void Reset()
		{
			// The close sound plays only if the window was showing; the window is then hidden and
			// the lot is forgotten.
			if(sSingleton.Visible)
				Audio.StartSound("ui_softwindow_close");

			sSingleton.Visible = false;
			mLotInfo = null;
		}

		internal void Show(bool show, UIBinInfo info, int availableFunds)
		{
			// Text is refreshed before Visible is set; a null info clears mLotInfo but leaves the
			// previous captions in place.
			UpdateInfo(info, availableFunds);
			Visible = show;
		}

		private void UpdateInfo(UIBinInfo lotInfo, int availableFunds)
		{
			mLotInfo = lotInfo;
			mFunds = availableFunds;

			if (mLotInfo != null )
			{
				int arbitaryMoveInPower = 0;
				Responder.Instance.PlayFlowModel.GetUniversityLotRentalPrice(lotInfo.LotId, ref arbitaryMoveInPower, ref mRentPrice);

				RefreshThumbnail(mLotInfo.LotId);

				mAvailableFunds.Caption = UIUtils.FormatMoney(mFunds);
				mAvailableFunds.Visible = true;

				mSinglePrice.Caption = UIUtils.FormatMoney(mRentPrice);
				mSinglePrice.Visible = true;

				mLotAddress.Caption = lotInfo.LotAddress;
				mLotName.Caption = lotInfo.LotName;

				mLotSize.Caption = UIUtils.FormatLotSize((int)mLotInfo.LotSizeX, (int)mLotInfo.LotSizeY);

				// Example: with funds of 1000 and a rent of 1200, Rent is disabled unless
				// FreeRealEstate is set; with funds of 1200 and a rent of 1200, it is enabled
				// because the test is >=.
				mPurchaseButton.Enabled = (mFunds >= mRentPrice) || Responder.Instance.BinModel.FreeRealEstate;

				// A disabled button gets the insufficient-funds tooltip, and an enabled one gets
				// the rent tooltip.
				if (!mPurchaseButton.Enabled)
				{
					mPurchaseButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/PlayFlowUniversityRentPanel:InsufficientFunds");
				}
				else
				{
					mPurchaseButton.TooltipText = Responder.Instance.LocalizationModel.LocalizeString("UI/Caption/PlayFlowUniversityRentPanel:Rent");
				}
			}
		}

		private void OnRentClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Ignored while the household panel is zooping or no lot is shown, so the window stays
			// open.
			if (mLotInfo != null && PlayFlowController.Singleton != null && !PlayFlowController.Singleton.IsHouseholdZooping)
			{
				// The as cast gives null if UniversityTravelFlow is another IFlow type; the window
				// still closes, but nothing is reported.
				PlayFlowUniversityTravelFlow uniFlow = PlayFlowController.Singleton.UniversityTravelFlow as PlayFlowUniversityTravelFlow;
				if(null != uniFlow)
					uniFlow.HouseholdSelectApproved(mLotInfo);

				this.Visible = false;
				Audio.StartSound("ui_softwindow_close");
			}
		}

		private void OnCancelClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			// Unlike Rent, Cancel always hides the window and plays the sound, even during a zoop;
			// the travel flow is told only when no zoop is running, with null in place of a lot.
			this.Visible = false;
			Audio.StartSound("ui_softwindow_close");

			if (PlayFlowController.Singleton != null && !PlayFlowController.Singleton.IsHouseholdZooping)
			{
				PlayFlowUniversityTravelFlow uniFlow = PlayFlowController.Singleton.UniversityTravelFlow as PlayFlowUniversityTravelFlow;
				if (null != uniFlow)
					uniFlow.HouseholdSelectApproved(null);
			}
		}

		private void OnZoomClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			Visible = false;
			// ZoomComplete is passed as the callback and shows the window again after the camera
			// zoom.
			PlayFlowController.Singleton.ZoomOnLot(mLotInfo.LotId, new Function(ZoomComplete));
		}

		private void ZoomComplete()
		{
			Visible = true;
		}

		private void RefreshThumbnail(ulong lotId)
		{
			// MaxValue stands for no lot; in that case the old thumbnail stays.
			if (lotId != ulong.MaxValue)
			{
				ImageDrawable drawable = mLotThumbnail.Drawable as ImageDrawable;

				if (drawable != null)
				{
					// The lot ID becomes the instance part of a resource key with a fixed type and
					// group 0, and a large thumbnail key is built from that key.
					ResourceKey lotResourceKey = new ResourceKey(lotId, 0x436FEE4C, 0);
					if (lotResourceKey != ResourceKey.kInvalidResourceKey)
					{
						ThumbnailKey thumbnailKey = new ThumbnailKey(lotResourceKey, ThumbnailSize.Large);
						drawable.Image = UIManager.GetThumbnailImage(thumbnailKey);
						// Invalidate forces a redraw so the new image appears.
						mLotThumbnail.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// Null when the thumbnail window has no image drawable.
		/// </summary>
		public UIImage LotImage
		{
			get
			{
				UIImage lotImage = null;

				ImageDrawable drawable = mLotThumbnail.Drawable as ImageDrawable;

				if (drawable != null)
				{
					lotImage = drawable.Image;
				}

				return lotImage;
			}
		}

		public Rect LotSrcRect
		{
			get
			{
				Rect lotRect = Rect.Empty;

				WindowBase parent = mLotThumbnail.Parent;
				// The thumbnail's corners are converted from its parent's coordinates to screen
				// coordinates, giving the lot image's rectangle on screen.
				lotRect = new Rect(parent.WindowToScreen(mLotThumbnail.Area.TopLeft), parent.WindowToScreen(mLotThumbnail.Area.BottomRight));

				return lotRect;
			}
		}
	}
}
