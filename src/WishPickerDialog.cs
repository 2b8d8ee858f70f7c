/*
 * Lets the user pick one initial major wish for a sim from a modal item grid. Show builds the
 * dialog, blocks in StartModal and returns the chosen wish, or null on cancel or when no dialog
 * opens. The constructor lays out the window, shows the sim's portrait and name, sorts the
 * possible wishes by name and fills the grid, leaving out invalid ones and preselecting the
 * current wish. OK stays disabled until a grid item is clicked, and OnEnd copies the selected
 * item's tag into Result.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public class WishPickerDialog : ModalDialog
	{
		private enum ControlIDs : uint
		{
			WishEntryIcon = 0x20u,
			WishEntryText = 0x22u,
			TextSimNameID = 2u,
			Unused = 3u,
			AvailableWishesItemGridID = 7u,
			ButtonCancelID = 12u,
			ButtonOkID = 13u,
			WindowSimIcon = 15u,
			TopPortionWindow = 115384320u,
			AvailableWishesBGWindow = 115384321u
		}

		protected const string kLayoutName = "WishPicker";

		private Color kWishAvailableTextColor = new Color(0xFF163996);

		private const int kWinExportID = 1;

		/// <summary>
		/// Non-null while Show's dialog is modal, which stops a second Show from opening another.
		/// </summary>
		private static WishPickerDialog sDialog = null;

		private ItemGrid mAvailableWishesItemGrid;

		private CAS.ISimDescription mCurrentSimDesc;

		private bool mbInCAS = false;

		private List<IInitialMajorWish> mAvailableWishes;

		private List<IInitialMajorWish> mInvalidWishes;

		private Window mAvailableWishesBGWindow;

		private IInitialMajorWish mResult;

		public IInitialMajorWish Result
		{
			get
			{
				return mResult;
			}
		}

		/// <summary>
		/// Returns null when modal dialogs are disabled or a picker is already open. Otherwise it
		/// returns the result set in OnEnd, which stays null after cancel.
		/// </summary>
		public static IInitialMajorWish Show(CAS.ISimDescription simDesc, uint currentWishID, List<IInitialMajorWish> invalidWishes, List<IInitialMajorWish> possibleWishes, bool bInCAS, bool center)
		{
			if (EnableModalDialogs && sDialog == null)
			{
				sDialog = new WishPickerDialog(simDesc, currentWishID, invalidWishes, possibleWishes, bInCAS, center);
				sDialog.StartModal();
				IInitialMajorWish result = sDialog.Result;
				sDialog = null;
				return result;
			}
			return null;
		}

		public WishPickerDialog(CAS.ISimDescription simDesc, uint currentWishID, List<IInitialMajorWish> invalidWishes, List<IInitialMajorWish> possibleWishes, bool bInCAS, bool center)
			: base("WishPicker", 1, true)
		{
			// With no window or no sim description, the constructor sets nothing up.
			if (mModalDialogWindow != null && simDesc != null)
			{
				mEnableBackgroundDarkening = !bInCAS;
				Rect area = mModalDialogWindow.Area;
				mbInCAS = bInCAS;
				if (mbInCAS)
				{
					// 115384320u is ControlIDs.TopPortionWindow. In CAS it is hidden, and the
					// dialog's top edge moves down by that child's bottom y, for example from 100
					// to 180 when the child ends at 80.
					WindowBase childByID = mModalDialogWindow.GetChildByID(115384320u);
					childByID.Visible = false;
					area = mModalDialogWindow.Area;
					area.TopLeft = new Vector2(area.TopLeft.x, area.TopLeft.y + childByID.Area.BottomRight.y);
				}
				else
				{
					// The fixed (-1, -1) position always passes the test below, so the dialog is
					// centered in its parent. For example, a 1024 by 768 parent and a 400 by 300
					// dialog give left 312 and top 234.
					Vector2 mousePosition = new Vector2(-1f, -1f);
					float dialogWidth = area.BottomRight.x - area.TopLeft.x;
					float dialogHeight = area.BottomRight.y - area.TopLeft.y;
					float left = mousePosition.x;
					float top = mousePosition.y;
					if (left < 0f && top < 0f)
					{
						Rect area2 = mModalDialogWindow.Parent.Area;
						float parentWidth = area2.BottomRight.x - area2.TopLeft.x;
						float parentHeight = area2.BottomRight.y - area2.TopLeft.y;
						left = (float)Math.Round((parentWidth - dialogWidth) / 2f);
						top = (float)Math.Round((parentHeight - dialogHeight) / 2f);
					}
					area.Set(left, top, left + dialogWidth, top + dialogHeight);
				}
				mModalDialogWindow.Area = area;
				if (center)
				{
					mModalDialogWindow.CenterInParent();
				}
				mAvailableWishesItemGrid = (mModalDialogWindow.GetChildByID(7u) as ItemGrid);
				mAvailableWishesBGWindow = (mModalDialogWindow.GetChildByID(115384321u) as Window);
				Window window = mModalDialogWindow.GetChildByID(15u) as Window;
				ImageDrawable imageDrawable = window.Drawable as ImageDrawable;
				if (imageDrawable != null && simDesc != null)
				{
					ThumbnailKey key = simDesc.GetThumbnailKey((ThumbnailSize)1, 0);
					key.mCamera = ThumbnailCamera.Normal;
					imageDrawable.Image = UIManager.GetThumbnailImage(key);
					window.Invalidate();
					Text nameText = mModalDialogWindow.GetChildByID(2u) as Text;
					nameText.Caption = simDesc.FullName;
				}
				Button button = mModalDialogWindow.GetChildByID(13u) as Button;
				if (button != null)
				{
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOkayButtonClick);
					// Disabled even when the current wish is preselected; only a click in the grid
					// enables it.
					button.Enabled = false;
				}
				button = (mModalDialogWindow.GetChildByID(12u) as Button);
				if (button != null)
				{
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(OnCancelButtonClick);
				}
				mAvailableWishesItemGrid.ItemClicked += new ItemGrid.ItemGridItemClickedEventHandler(OnAvailableWishesGridItemClicked);
				mCurrentSimDesc = simDesc;
				mAvailableWishes = possibleWishes;
				mInvalidWishes = invalidWishes;
				// List.Sort reorders the caller's list in place, by each wish's name for this sim.
				mAvailableWishes.Sort(CompareWishes);
				UpdateAvailableWishesGrid(currentWishID);
				OkayID = 13u;
				CancelID = 12u;
				mModalDialogWindow.Visible = true;
				Audio.StartSound("ui_hardwindow_open");
			}
		}

		/// <summary>
		/// Any nonzero endID takes the selected item's tag as the result, which is null if nothing
		/// is selected. An endID of 0 clears the selection and leaves mResult unchanged.
		/// </summary>
		protected override bool OnEnd(uint endID)
		{
			Audio.StartSound("ui_hardwindow_close");
			if (endID != 0)
			{
				mResult = (mAvailableWishesItemGrid.SelectedTag as IInitialMajorWish);
			}
			else
			{
				mAvailableWishesItemGrid.SelectedItem = -1;
			}
			return true;
		}

		private void OnOkayButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog(1u);
		}

		private void OnCancelButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;
			EndDialog(0u);
		}

		private void OnAvailableWishesGridItemClicked(ItemGrid sender, ItemGridCellClickEvent itemClicked)
		{
			Button button = mModalDialogWindow.GetChildByID(13u) as Button;
			if (button != null)
			{
				button.Enabled = true;
			}
		}

		/// <summary>
		/// Loads a fresh CASTraitEntry row from the layout for every wish. IDs 34 and 32 match
		/// ControlIDs.WishEntryText and WishEntryIcon, and the icon is left empty when the wish has
		/// no valid key. The wish itself becomes the cell's tag, which OnEnd and the tooltip read
		/// back.
		/// </summary>
		private void AddWishesToGrid(ItemGrid grid, ResourceKey layoutKey, IInitialMajorWish wish, bool useBGColor1)
		{
			Window window = UIManager.LoadLayout(layoutKey).GetWindowByExportID(1) as Window;
			StdDrawable stdDrawable = window.Drawable as StdDrawable;
			ResourceKey resourceKey = ResourceKey.CreatePNGKey(useBGColor1 ? "cas_traits_row_lighter_r2" : "cas_traits_row_darker_r2", 0u);
			stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(resourceKey);
			if (window != null)
			{
				Text wishNameText = window.GetChildByID(34u) as Text;
				wishNameText.Caption = wish.GetMajorWishName(mCurrentSimDesc);
				wishNameText.TextColor = kWishAvailableTextColor;
				Window iconWindow = window.GetChildByID(32u) as Window;
				ImageDrawable imageDrawable = iconWindow.Drawable as ImageDrawable;
				imageDrawable.Image = ((wish.PrimaryIconKey != ResourceKey.kInvalidResourceKey) ? UIManager.LoadUIImage(wish.PrimaryIconKey) : null);
				window.ToolTipUseDefault = false;
				window.ToolTipStartTime = CASCharacter.kTooltipHoverDelay;
				window.CreateTooltipCallbackFunction = CreateWishesTooltip;
				grid.AddItem(new ItemGridCellItem(window, wish));
			}
		}

		private void UpdateAvailableWishesGrid(uint currentWishId)
		{
			mAvailableWishesItemGrid.Clear();
			bool useBGColor = false;
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CASTraitEntry", 0u);
			// Invalid wishes are skipped without toggling the stripe, so visible rows keep
			// alternating, starting with the darker image.
			foreach (IInitialMajorWish mAvailableWish in mAvailableWishes)
			{
				if (!mInvalidWishes.Contains(mAvailableWish))
				{
					AddWishesToGrid(mAvailableWishesItemGrid, layoutKey, mAvailableWish, useBGColor);
					// The row just added is at Count - 1; if several wishes share the ID, the last
					// one stays selected.
					if (mAvailableWish.PrimitiveId == currentWishId)
					{
						mAvailableWishesItemGrid.SelectedItem = mAvailableWishesItemGrid.Count - 1;
					}
					useBGColor = !useBGColor;
				}
			}
		}

		public int CompareWishes(IInitialMajorWish wishA, IInitialMajorWish wishB)
		{
			string majorWishName = wishA.GetMajorWishName(mCurrentSimDesc);
			string majorWishName2 = wishB.GetMajorWishName(mCurrentSimDesc);
			return majorWishName.CompareTo(majorWishName2);
		}

		/// <summary>
		/// Places the tooltip 10 units to the right of the wish list's background, at y 60 in CAS
		/// or 120 otherwise, converted from the background's parent to screen coordinates. Returns
		/// null when no tagged item is under the mouse.
		/// </summary>
		private Tooltip CreateWishesTooltip(Vector2 mousePos, WindowBase parent, ref Vector2 tooltipPosition)
		{
			WindowBase mAvailableWishesBGWindow = this.mAvailableWishesBGWindow;
			float y = mbInCAS ? 60f : 120f;
			tooltipPosition = new Vector2(mAvailableWishesBGWindow.Area.BottomRight.x + 10f, y);
			tooltipPosition = mAvailableWishesBGWindow.Parent.WindowToScreen(tooltipPosition);
			ItemGridCellItem item = default(ItemGridCellItem);
			if (mAvailableWishesItemGrid.GetItemAtPosition(mousePos, ref item) && item.mTag != null)
			{
				return new LifetimeWishTooltip(item.mTag as IInitialMajorWish, mCurrentSimDesc);
			}
			return null;
		}
	}
}
