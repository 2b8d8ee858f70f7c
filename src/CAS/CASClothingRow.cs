/*
 * Shows one horizontally scrolling row of thumbnails, either the design presets of a single
 * CASPart or a list of featured store items, using five reusable grid windows of which the middle
 * three sit on screen at rest. CreateGridItems builds the entry list, optionally adding a temp
 * entry for a worn design that matches no preset. PopulateGrid loads entries into the grid
 * windows, and Update, called each frame with the elapsed time, slides the windows and recycles
 * whichever one leaves one end by moving it to the other end and loading the next entry. mOffset
 * marks the ring position of the leftmost window. The row controller is told about selections,
 * removals, focus and temp-row scrolling, and store items are bought on a simulator task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.CustomContent;
using Sims3.UI.Hud;
using Sims3.UI.Store;

namespace Sims3.UI.CAS
{
	public class CASClothingRow : Window
	{
		/// <summary>
		/// Kind of entry that is selected, as reported by SelectedType; Temp means the worn design
		/// matches no listed preset and a placeholder entry stands for it.
		/// </summary>
		public enum SelectedTypes : uint
		{
			None = 0,
			Part = 1,
			Preset = 2,
			UserPreset = 3,
			Temp = 4
		}

		/// <summary>
		/// Child window IDs of the row layout; the numeric IDs passed to GetChildByID in this class
		/// are these values written as literals, and grid window i has ID GridWindowStart + i.
		/// </summary>
		private enum ControlIDs : uint
		{
			ThumbnailContainer = 32,
			Thumbnail = 33,
			HitMask = 34,
			ItemCustom = 35,
			WindowMask = 36,
			SelectionState = 37,
			GlowMask = 38,
			RemoveItemOverlay = 39,
			Unsaved = 40,
			WardrobeIcon = 41,
			ButtonLeft = 48,
			ButtonRight = 49,
			ArrowLeft = 50,
			ArrowRight = 51,
			GridWindowStart = 80,
			ClothingWindow = 256,
			ClipWindow = 257,
			FeaturedItemRowBorder = 512,
			FeaturedItemBorder = 768,
			FeaturedItemBuyButton = 769,
			FeaturedItemBuyNowText = 770,
			FeaturedItemSaleIcon = 771
		}

		/// <summary>
		/// Used as bit flags on an entry: Highlighted is set while the hover effect plays and
		/// Active while the entry is selected, so both can be set at once and Normal means neither.
		/// </summary>
		private enum WindowState : uint
		{
			Normal = 0,
			Highlighted = 1,
			Active = 2
		}

		/// <summary>
		/// One entry of the row; mData is a CASPartPreset, a CASPart, an IFeaturedStoreItem, or
		/// null for the temp placeholder, and a grid window's Tag holds the entry it currently
		/// shows.
		/// </summary>
		private class ClothingThumbnail
		{
			public object mData;

			/// <summary>
			/// Position of the entry in mItems; entries are added with consecutive indexes, so the
			/// entry with index i sits at mItems[i].
			/// </summary>
			public int mIndex;

			/// <summary>
			/// Thumbnail image, released in Dispose; null for the temp placeholder.
			/// </summary>
			public UIImage mThumbnail;

			public WindowState mState;
		}

		/// <summary>
		/// Grid slots 1 to 3 are on screen at rest; slots 0 and 4 are spares just past each end,
		/// filled ahead of scrolling.
		/// </summary>
		private static readonly int kNumVisibleWindows = 3;

		private static readonly int kNumGridWindows = 5;

		/// <summary>
		/// Background images for a grid window at rest, selected and hovered.
		/// </summary>
		private static string kNormalImage = "cas_glb_thumb_r2";

		private static string kActiveImage = "cas_glb_thumb_ac_r2";

		private static string kHighlightImage = "cas_glb_thumb_hl_r2";

		private ICASRowController mRowController;

		private Window mMainWindow;

		private Window mClipWindow;

		private Button mLeftButton;

		private Button mRightButton;

		private WindowBase mLeftArrow;

		private WindowBase mRightArrow;

		/// <summary>
		/// The five recycled grid windows; their ring order starts at mOffset and wraps modulo
		/// five.
		/// </summary>
		private WindowBase[] mGridWindows = new WindowBase[kNumGridWindows];

		private Window[] mThumbnailWindows = new Window[kNumGridWindows];

		/// <summary>
		/// Home x position of each grid window as laid out, read once in Init; entries 1 and 3
		/// bound the on-screen range and 0 and 4 bound the range IsWindowVisible accepts.
		/// </summary>
		private float[] mGridPositions = new float[kNumGridWindows];

		/// <summary>
		/// True while grid window i shows its hover highlight; TriggerEffect compares against it so
		/// it acts only on a change.
		/// </summary>
		private bool[] mEffectPlaying = new bool[kNumGridWindows];

		/// <summary>
		/// Either a CASPart, whose presets fill the row, or a List&lt;object&gt; of featured store
		/// items.
		/// </summary>
		private object mObjectOfInterest;

		private ArrayList mItems = new ArrayList();

		/// <summary>
		/// Index into mItems of the selected entry, or -1.
		/// </summary>
		private int mSelectedItem = -1;

		/// <summary>
		/// Scroll direction for the current frame: -1 moves windows left to reveal later entries, 1
		/// moves them right, 0 stops.
		/// </summary>
		private float mDirection;

		/// <summary>
		/// Entry count used for scroll limits; kept equal to mItems.Count when the temp entry is
		/// added or removed.
		/// </summary>
		private int mNumItems;

		/// <summary>
		/// Index in mGridWindows of the ring's leftmost window.
		/// </summary>
		private int mOffset;

		/// <summary>
		/// True when entry 0 rests at slot 1 (left) or the last entry at slot 3 (right); the arrow
		/// on that side is hidden and scrolling toward it stops.
		/// </summary>
		private bool mLeftEdge = true;

		private bool mRightEdge;

		/// <summary>
		/// Distance between neighbouring home slots, used when a window is moved to the far end of
		/// the ring.
		/// </summary>
		private float mWindowPadding;

		private WindowBase mFeaturedStoreItemBorder;

		/// <summary>
		/// Windows holding the lowest and highest loaded entry indexes; these can differ from the
		/// ring ends, for example after a fast populate slot 0 is left empty and mLeftmostWindow is
		/// slot 1.
		/// </summary>
		private WindowBase mLeftmostWindow;

		private WindowBase mRightmostWindow;

		/// <summary>
		/// True while mItems ends with the temp placeholder.
		/// </summary>
		private bool mTempWindowValid;

		/// <summary>
		/// Grid window that shows or showed the temp entry; while set with mTempWindowValid false,
		/// Update scrolls right until the gap left by the removed entry is closed.
		/// </summary>
		private WindowBase mTempWindow;

		/// <summary>
		/// Window, once known, of the entry Update is scrolling into the on-screen range.
		/// </summary>
		private WindowBase mTargetWindow;

		/// <summary>
		/// Entry index Update scrolls into view, or -1 for none; cleared when the cursor is over an
		/// arrow.
		/// </summary>
		private int mTargetWindowIndex = -1;

		/// <summary>
		/// Set by the content type filter while entries are built.
		/// </summary>
		private bool mHasFilterableContent;

		/// <summary>
		/// True when the active wardrobe contains the row's part; shows the wardrobe icon on each
		/// preset window.
		/// </summary>
		private bool mIsWardrobePart;

		/// <summary>
		/// Scroll speed in position units per second; a 0.05 second frame moves the row 10 units.
		/// </summary>
		[Tunable]
		private static float kScrollSpeed = 200f;

		/// <summary>
		/// Returned by CASPart when the object of interest is not a CASPart; comparing keys against
		/// it tells part rows from store rows.
		/// </summary>
		private static readonly CASPart kInvalidCASPart = default(CASPart);

		/// <summary>
		/// Passed to each loaded window's custom content icon.
		/// </summary>
		private bool mIsEp5Base;

		public ICASRowController RowController
		{
			get
			{
				return mRowController;
			}
			set
			{
				mRowController = value;
			}
		}

		public object ObjectOfInterest
		{
			get
			{
				return mObjectOfInterest;
			}
			set
			{
				mObjectOfInterest = value;
			}
		}

		/// <summary>
		/// Yields the object of interest only when it is a CASPart, else kInvalidCASPart; setting
		/// it replaces the object of interest.
		/// </summary>
		public CASPart CASPart
		{
			get
			{
				if (mObjectOfInterest is CASPart)
				{
					CASPart result = (CASPart)mObjectOfInterest;
					return result;
				}
				return kInvalidCASPart;
			}
			set
			{
				mObjectOfInterest = value;
			}
		}

		/// <summary>
		/// Setting a new value drops any temp entry and restyles the windows; setting the same
		/// value does nothing.
		/// </summary>
		public int SelectedItem
		{
			get
			{
				return mSelectedItem;
			}
			set
			{
				if (mSelectedItem != value)
				{
					mSelectedItem = value;
					ClearTempItem();
					UpdateSelectedStates();
				}
			}
		}

		/// <summary>
		/// Temp takes precedence whenever the placeholder exists and something is selected. A
		/// preset with id uint.MaxValue is the part's base design and counts as Part; one whose
		/// custom content type is a CAS preset counts as UserPreset.
		/// </summary>
		public SelectedTypes SelectedType
		{
			get
			{
				if (mSelectedItem == -1)
				{
					return SelectedTypes.None;
				}
				if (mTempWindowValid)
				{
					return SelectedTypes.Temp;
				}
				ClothingThumbnail clothingThumbnail = mItems[mSelectedItem] as ClothingThumbnail;
				if (clothingThumbnail != null)
				{
					if (clothingThumbnail.mData is CASPart)
					{
						return SelectedTypes.Part;
					}
					if (clothingThumbnail.mData is CASPartPreset)
					{
						CASPartPreset cASPartPreset = (CASPartPreset)clothingThumbnail.mData;
						if (cASPartPreset.mPresetId == uint.MaxValue)
						{
							return SelectedTypes.Part;
						}
						if (UIUtils.ExtractCustomContentType(UIUtils.GetCASCustomContentType(cASPartPreset.mPart.Key, cASPartPreset.mPresetId)) == ResourceKeyContentCategory.CASPreset)
						{
							return SelectedTypes.UserPreset;
						}
						return SelectedTypes.Preset;
					}
				}
				return SelectedTypes.None;
			}
		}

		/// <summary>
		/// Data of the selected entry, which is null for the temp placeholder.
		/// </summary>
		public object Selection
		{
			get
			{
				if (mSelectedItem == -1)
				{
					return null;
				}
				return (mItems[mSelectedItem] as ClothingThumbnail).mData;
			}
		}

		public bool HasFilterableContent
		{
			get
			{
				return mHasFilterableContent;
			}
		}

		public bool UseEp5AsBaseContent
		{
			set
			{
				mIsEp5Base = value;
			}
		}

		public CASClothingRow(uint winHandle) : base(winHandle)
		{
		}

		/// <summary>
		/// Looks up child windows, hooks mouse, focus and fade events and records each grid
		/// window's home x, with slot spacing taken from slots 0 and 1. It ends with
		/// PopulateGrid(true), which loads no slot while mItems is empty.
		/// </summary>
		public override void Init()
		{
			mMainWindow = GetChildByID(256u, true) as Window;
			mMainWindow.Visible = true;
			mMainWindow.MouseWheel += OnMouseWheel;
			mMainWindow.FocusAcquired += OnMainWindowFocusAcquired;
			mClipWindow = (GetChildByID(257u, true) as Window);
			mLeftButton = (GetChildByID(48u, false) as Button);
			mRightButton = (GetChildByID(49u, false) as Button);
			mLeftArrow = GetChildByID(50u, false);
			mRightArrow = GetChildByID(51u, false);
			mLeftArrow.FadeTransitionFinished += OnArrowButtonEffectFinished;
			mRightArrow.FadeTransitionFinished += OnArrowButtonEffectFinished;
			for (int i = 0; i < mGridWindows.Length; i++)
			{
				mEffectPlaying[i] = false;
				mGridWindows[i] = mMainWindow.GetChildByID((uint)(80 + i), true);
				mGridPositions[i] = mGridWindows[i].Position.x;
				mGridWindows[i].MouseDown += OnClothingSelect;
				mGridWindows[i].MouseWheel += OnMouseWheel;
				mGridWindows[i].FadeTransitionFinished += OnFadeTransitionFinishedEater;
				Window thumbnailWindow = mGridWindows[i].GetChildByID(33u, false) as Window;
				mThumbnailWindows[i] = thumbnailWindow;
			}
			mWindowPadding = mGridWindows[1].Position.x - mGridWindows[0].Position.x;
			mFeaturedStoreItemBorder = GetChildByID(512u, true);
			if (mFeaturedStoreItemBorder != null)
			{
				mFeaturedStoreItemBorder.Visible = !(mObjectOfInterest is CASPart);
			}
			PopulateGrid(true);
		}

		/// <summary>
		/// Releases each entry's thumbnail and unhooks the grid window mouse handlers before the
		/// base disposal.
		/// </summary>
		public override void Dispose()
		{
			for (int i = 0; i < mItems.Count; i++)
			{
				ClothingThumbnail clothingThumbnail = mItems[i] as ClothingThumbnail;
				if (clothingThumbnail.mThumbnail != null)
				{
					clothingThumbnail.mThumbnail.Dispose();
					clothingThumbnail.mThumbnail = null;
				}
			}
			mItems.Clear();
			for (int i = 0; i < mGridWindows.Length; i++)
			{
				mGridWindows[i].MouseDown -= OnClothingSelect;
				mGridWindows[i].MouseWheel -= OnMouseWheel;
			}
			base.Dispose();
		}

		public ArrayList CreateGridItems()
		{
			return CreateGridItems(false);
		}

		/// <summary>
		/// Rebuilds mItems from the object of interest and resets temp state; allowTemp lets a
		/// placeholder be appended when the worn design matches no preset. The list returned is the
		/// row's own mItems.
		/// </summary>
		public ArrayList CreateGridItems(bool allowTemp)
		{
			mItems.Clear();
			mTempWindow = null;
			mTempWindowValid = false;
			AddClothingItemAndPresets(mObjectOfInterest, allowTemp);
			if (mFeaturedStoreItemBorder != null)
			{
				mFeaturedStoreItemBorder.Visible = !(mObjectOfInterest is CASPart);
			}
			mNumItems = mItems.Count;
			return mItems;
		}

		public void PopulateGrid()
		{
			PopulateGrid(false);
		}

		/// <summary>
		/// With fastTransition, snaps all windows to their home positions and loads entries from
		/// slot 1; otherwise keeps the current scroll, reloads entries in place and makes the
		/// selection the scroll target for Update. Both paths recompute the selection first and
		/// restyle windows and arrows last.
		/// </summary>
		public void PopulateGrid(bool fastTransition)
		{
			UpdateSelectedItem();
			if (fastTransition)
			{
				for (int i = 0; i < kNumGridWindows; i++)
				{
					mGridWindows[i].Visible = false;
					Vector2 position = mGridWindows[i].Position;
					position.x = mGridPositions[i];
					mGridWindows[i].Position = position;
				}
				mOffset = 0;
				// Slot 0 is the off-screen left spare, so items fill slots 1 to lastSlot. With 2 items
				// lastSlot is 2 and slots 1 and 2 get items 0 and 1.
				int lastSlot = Math.Min(mNumItems, kNumVisibleWindows + 1);
				for (int i = 0; i <= lastSlot; i++)
				{
					if (i - 1 >= 0)
					{
						SetWindowData(mGridWindows[i], mItems[i - 1], false);
					}
				}
				// mRightEdge is set at once when all entries fit in the three visible slots.
				mLeftmostWindow = mGridWindows[1];
				mRightmostWindow = mGridWindows[lastSlot];
				mLeftEdge = true;
				mRightEdge = (mNumItems <= kNumVisibleWindows);
			}
			else
			{
				// Walks the ring from its leftmost window; a window already holding an entry is
				// reloaded with the entry now at that index, and untagged windows after it take
				// the following indexes.
				int nextItemIndex = -1;
				for (int i = 0; i < kNumGridWindows; i++)
				{
					int slot = (i + mOffset) % kNumGridWindows;
					mGridWindows[slot].Visible = false;
					ClothingThumbnail clothingThumbnail = mGridWindows[slot].Tag as ClothingThumbnail;
					if (clothingThumbnail != null)
					{
						if (clothingThumbnail.mIndex < mItems.Count)
						{
							SetWindowData(mGridWindows[slot], mItems[clothingThumbnail.mIndex], false);
						}
						else if (clothingThumbnail.mIndex == mItems.Count && !mTempWindowValid)
						{
							if (!mTempWindowValid)
							{
								mTempWindow = mGridWindows[slot];
							}
							mGridWindows[slot].Tag = null;
						}
						nextItemIndex = clothingThumbnail.mIndex;
						nextItemIndex++;
					}
					else if (nextItemIndex >= 0)
					{
						if (nextItemIndex < mItems.Count)
						{
							SetWindowData(mGridWindows[slot], mItems[nextItemIndex], false);
						}
						else if (nextItemIndex == mItems.Count && !mTempWindowValid)
						{
							mGridWindows[slot].Tag = null;
						}
						nextItemIndex++;
					}
				}
				mTargetWindowIndex = mSelectedItem;
			}
			UpdateSelectedStates();
			mLeftArrow.Visible = !mLeftEdge;
			mRightArrow.Visible = !mRightEdge;
		}

		public void ShowSelectedItem(bool fastTransition)
		{
			PopulateGrid(fastTransition);
		}

		/// <summary>
		/// Per-frame step: sets hover effects, picks the scroll direction, moves all five windows
		/// by the same step and recycles a window that leaves one end.
		/// </summary>
		public void Update(float dt)
		{
			Vector2 cursorPosition = UIManager.GetCursorPosition();
			// Hover test for part rows: the hit mask's area is offset by the grid window's
			// top-left and compared with the cursor in clip window coordinates. A grid window
			// without a hit mask ends the whole update.
			for (int i = 0; i < kNumGridWindows; i++)
			{
				if (mObjectOfInterest is CASPart)
				{
					WindowBase childByID = mGridWindows[i].GetChildByID(34u, false);
					if (childByID == null)
					{
						return;
					}
					Vector2 point = mClipWindow.ScreenToWindow(cursorPosition);
					Rect area = mGridWindows[i].Area;
					Rect rect = new Rect(area.TopLeft + childByID.Area.TopLeft, area.TopLeft + childByID.Area.BottomRight);
					TriggerEffect(i, !rect.Contains(point), false);
				}
			}
			// With three entries or fewer and entry 0 resting at slot 1 everything fits, so
			// nothing scrolls and a leftover temp window is dropped.
			if (mNumItems <= kNumVisibleWindows && GetLeftMostVisibleWindow().Position.x == mGridPositions[1])
			{
				ClothingThumbnail clothingThumbnail = GetLeftMostVisibleWindow().Tag as ClothingThumbnail;
				if (clothingThumbnail == null || clothingThumbnail.mIndex == 0)
				{
					if (mTempWindow != null && !mTempWindowValid)
					{
						mTempWindow.Tag = null;
						mTempWindow = null;
					}
					return;
				}
			}
			// Hovering an arrow sets the direction and cancels any target; the right arrow moves
			// windows left.
			Vector2 cursorPoint = mMainWindow.ScreenToWindow(UIManager.GetCursorPosition());
			Rect rightArrowArea = mRightArrow.Area;
			Rect leftArrowArea = mLeftArrow.Area;
			if (rightArrowArea.Contains(cursorPoint))
			{
				mDirection = -1f;
				mTargetWindowIndex = -1;
				mTargetWindow = null;
			}
			else if (leftArrowArea.Contains(cursorPoint))
			{
				mDirection = 1f;
				mTargetWindowIndex = -1;
				mTargetWindow = null;
			}
			else
			{
				mDirection = 0f;
			}
			// A removed temp entry's window still in range forces a rightward scroll; once it has
			// left the range the ring steps back one place.
			if (!mTempWindowValid && mTempWindow != null)
			{
				if (IsWindowVisible(mTempWindow))
				{
					mDirection = 1f;
				}
				else
				{
					mTempWindow = null;
					mOffset = (mOffset + kNumGridWindows - 1) % kNumGridWindows;
					mRightmostWindow = GetRightMostWindow();
				}
			}
			else if (mTargetWindowIndex != -1)
			{
				// Reads the entry indexes at the ring ends and at the outer visible slots, with
				// missing tags defaulting past either end. The direction then moves the target
				// toward the range between slots 1 and 3, and the target is cleared once it rests
				// there.
				int rightmostIndex = mItems.Count + 1;
				int rightmostVisibleIndex = mItems.Count + 1;
				int leftmostIndex = -1;
				int leftmostVisibleIndex = -1;
				ClothingThumbnail clothingThumbnail2 = GetRightMostWindow().Tag as ClothingThumbnail;
				if (clothingThumbnail2 != null)
				{
					rightmostIndex = clothingThumbnail2.mIndex;
				}
				clothingThumbnail2 = (GetRightMostVisibleWindow().Tag as ClothingThumbnail);
				if (clothingThumbnail2 != null)
				{
					rightmostVisibleIndex = clothingThumbnail2.mIndex;
				}
				clothingThumbnail2 = (GetLeftMostWindow().Tag as ClothingThumbnail);
				if (clothingThumbnail2 != null)
				{
					leftmostIndex = clothingThumbnail2.mIndex;
				}
				clothingThumbnail2 = (GetLeftMostVisibleWindow().Tag as ClothingThumbnail);
				if (clothingThumbnail2 != null)
				{
					leftmostVisibleIndex = clothingThumbnail2.mIndex;
				}
				if (mTargetWindowIndex <= leftmostIndex && !mLeftEdge)
				{
					mDirection = 1f;
					if (mTargetWindowIndex == leftmostIndex)
					{
						mTargetWindow = GetLeftMostWindow();
					}
				}
				else if (mTargetWindowIndex >= rightmostIndex && !mRightEdge)
				{
					mDirection = -1f;
					if (mTargetWindowIndex == rightmostIndex)
					{
						mTargetWindow = GetRightMostWindow();
					}
				}
				else if (mTargetWindowIndex == leftmostVisibleIndex && GetLeftMostVisibleWindow().Position.x < mGridPositions[1])
				{
					mDirection = 1f;
					mTargetWindow = GetLeftMostVisibleWindow();
				}
				else if (mTargetWindowIndex == rightmostVisibleIndex && GetRightMostVisibleWindow().Position.x > mGridPositions[3])
				{
					mDirection = -1f;
					mTargetWindow = GetRightMostVisibleWindow();
				}
				else if (mTargetWindow != null && mTargetWindow.Position.x < mGridPositions[1])
				{
					mDirection = 1f;
				}
				else if (mTargetWindow != null && mTargetWindow.Position.x > mGridPositions[3])
				{
					mDirection = -1f;
				}
				else
				{
					mTargetWindowIndex = -1;
					mTargetWindow = null;
				}
			}
			// Without a pending temp window, nothing moves when there is no direction or the row
			// already rests at the edge it would scroll toward.
			if (mTempWindowValid || mTempWindow == null)
			{
				if (mDirection == 0f || (mDirection > 0f && mLeftEdge) || (mDirection < 0f && mRightEdge))
				{
					return;
				}
			}
			mLeftEdge = false;
			mRightEdge = false;
			float stopDistance = 0f;
			// Example: dt 0.05 and direction -1 give a step of -10; if the last entry's window is
			// 6 right of slot 3 the stop distance is -6, so the step is clamped to -6 and the
			// right edge is set.
			float scrollStep = dt * kScrollSpeed * mDirection;
			if (mDirection > 0f)
			{
				ClothingThumbnail clothingThumbnail3 = mLeftmostWindow.Tag as ClothingThumbnail;
				// Entry 0 must stop exactly at slot 1, which sets the left edge.
				if (clothingThumbnail3.mIndex == 0)
				{
					stopDistance = mGridPositions[1] - mLeftmostWindow.Position.x;
					if (scrollStep >= stopDistance)
					{
						scrollStep = stopDistance;
						mLeftEdge = true;
					}
				}
				// A pending temp window is stopped at slot 4, just off screen; the window before
				// it in ring order becomes the rightmost loaded one and the pending temp window is
				// dropped.
				if (mTempWindow != null)
				{
					float tempWindowRoom = mGridPositions[4] - mTempWindow.Position.x;
					if (!mTempWindowValid && (scrollStep >= tempWindowRoom || mLeftEdge))
					{
						scrollStep = Math.Min(scrollStep, tempWindowRoom);
						mRightEdge = true;
						for (int i = 0; i < kNumGridWindows; i++)
						{
							if (mGridWindows[i] == mTempWindow)
							{
								if (i != 0)
								{
									mRightmostWindow = mGridWindows[i - 1];
									break;
								}
								mRightmostWindow = mGridWindows[kNumGridWindows - 1];
								break;
							}
						}
						mTempWindow = null;
					}
				}
				else if (mTargetWindow != null)
				{
					// A target window stops exactly at slot 1.
					stopDistance = mGridPositions[1] - mTargetWindow.Position.x;
					if (scrollStep >= stopDistance)
					{
						scrollStep = stopDistance;
						mTargetWindow = null;
					}
				}
			}
			else if (mDirection < 0f)
			{
				ClothingThumbnail clothingThumbnail3 = mRightmostWindow.Tag as ClothingThumbnail;
				// The last entry stops exactly at slot 3, since kNumVisibleWindows is 3.
				if (clothingThumbnail3.mIndex == mNumItems - 1)
				{
					stopDistance = mGridPositions[kNumVisibleWindows] - mRightmostWindow.Position.x;
					if (scrollStep <= stopDistance)
					{
						scrollStep = stopDistance;
						mRightEdge = true;
					}
				}
				if (mTargetWindow != null)
				{
					// A target window stops exactly at slot 3.
					stopDistance = mGridPositions[3] - mTargetWindow.Position.x;
					if (scrollStep <= stopDistance)
					{
						scrollStep = stopDistance;
						mTargetWindow = null;
					}
				}
			}
			// All five windows move by the same step, so their spacing stays mWindowPadding.
			for (int i = 0; i < kNumGridWindows; i++)
			{
				float x = mGridWindows[i].Position.x + scrollStep;
				Vector2 val = new Vector2(x, mGridWindows[i].Position.y);
				mGridWindows[i].Position = val;
			}
			WindowBase leftMostWindow = GetLeftMostWindow();
			WindowBase rightMostWindow = GetRightMostWindow();
			// Moving left, the ring's leftmost window, once past the range, is placed one slot
			// right of the ring's rightmost window, mOffset advances and it loads the entry after
			// the highest loaded one. Example: with mOffset 0, window 0 moves behind window 4 and
			// mOffset becomes 1.
			if (mDirection < 0f && !IsWindowVisible(leftMostWindow))
			{
				ClothingThumbnail clothingThumbnail3 = mRightmostWindow.Tag as ClothingThumbnail;
				if (clothingThumbnail3.mIndex < mNumItems - 1)
				{
					float x2 = rightMostWindow.Position.x + mWindowPadding;
					Vector2 val2 = new Vector2(x2, leftMostWindow.Position.y);
					leftMostWindow.Position = val2;
					mOffset = (mOffset + 1) % kNumGridWindows;
					SetWindowData(leftMostWindow, mItems[clothingThumbnail3.mIndex + 1], true);
					mRightmostWindow = leftMostWindow;
					mLeftmostWindow = GetLeftMostWindow();
				}
			}
			else if (mDirection > 0f && !IsWindowVisible(rightMostWindow))
			{
				// Mirror case moving right: the ring's rightmost window goes one slot left of the
				// leftmost, mOffset steps back and it loads the entry before the lowest loaded
				// one, unless entry 0 is already loaded.
				ClothingThumbnail clothingThumbnail3 = mLeftmostWindow.Tag as ClothingThumbnail;
				if (clothingThumbnail3.mIndex >= 1)
				{
					float x3 = leftMostWindow.Position.x - mWindowPadding;
					Vector2 val3 = new Vector2(x3, rightMostWindow.Position.y);
					rightMostWindow.Position = val3;
					mOffset = (mOffset + kNumGridWindows - 1) % kNumGridWindows;
					SetWindowData(rightMostWindow, mItems[clothingThumbnail3.mIndex - 1], true);
					mLeftmostWindow = rightMostWindow;
					mRightmostWindow = GetRightMostWindow();
				}
			}
			mLeftArrow.Visible = !mLeftEdge;
			mRightArrow.Visible = !mRightEdge;
			// Once no temp window remains, this row gives up the controller's temp-focused slot
			// that ClearTempItem claimed.
			if (mTempWindow == null && this == mRowController.TempFocusedRow)
			{
				mRowController.TempFocusedRow = null;
			}
		}

		/// <summary>
		/// Recomputes the selection from the worn part. Only a part row whose part is worn for its
		/// body type gets one: the first preset whose design string matches the worn design, or a
		/// temp entry when none matches. A part row whose part is not worn loses its temp entry,
		/// and store rows stay at -1.
		/// </summary>
		public void UpdateSelectedItem()
		{
			mSelectedItem = -1;
			CASPart cASPart = CASPart;
			if (cASPart.Key != kInvalidCASPart.Key)
			{
				CASPart wornPart = GetWornPart(cASPart.BodyType);
				if (wornPart.BodyType == cASPart.BodyType && wornPart.Key == cASPart.Key)
				{
					for (int i = 0; i < mItems.Count; i++)
					{
						ClothingThumbnail clothingThumbnail = mItems[i] as ClothingThumbnail;
						string designPreset = Responder.Instance.CASModel.GetDesignPreset(wornPart);
						CASPartPreset cASPartPreset = clothingThumbnail.mData as CASPartPreset;
						if (cASPartPreset != null && CASUtils.DesignPresetCompare(designPreset, cASPartPreset.mPresetString))
						{
							mSelectedItem = i;
							ClearTempItem();
							break;
						}
					}
					if (mSelectedItem == -1)
					{
						AddTempItem();
					}
				}
				else
				{
					ClearTempItem();
				}
			}
		}

		/// <summary>
		/// Enables or disables both arrows; focus changes turn them on for the focused row and off
		/// for the previous one.
		/// </summary>
		internal void SetArrowGlow(bool glow)
		{
			mLeftArrow.Enabled = glow;
			mRightArrow.Enabled = glow;
		}

		/// <summary>
		/// Marks each grid window fade transition as handled so it goes no further.
		/// </summary>
		private void OnFadeTransitionFinishedEater(WindowBase sender, UIHandledEventArgs args)
		{
			args.Handled = true;
		}

		/// <summary>
		/// Wheel input over the row scrolls the containing grid instead.
		/// </summary>
		private void OnMouseWheel(WindowBase sender, UIMouseEventArgs args)
		{
			mRowController.ContainerGrid.OnGridMouseWheel(sender, args);
		}

		/// <summary>
		/// The previously focused row has every hover effect forced off and its arrows disabled,
		/// then this row becomes the focused row, enables its arrows and comes to the front.
		/// </summary>
		private void OnMainWindowFocusAcquired(WindowBase sender, UIFocusChangeEventArgs args)
		{
			CASClothingRow focusedRow = mRowController.CurrentFocusedRow;
			if (focusedRow != null)
			{
				for (int i = 0; i < kNumGridWindows; i++)
				{
					focusedRow.TriggerEffect(i, true, true);
				}
				focusedRow.SetArrowGlow(false);
			}
			mRowController.CurrentFocusedRow = this;
			SetArrowGlow(true);
			MoveToFront();
		}

		/// <summary>
		/// Acts on the clicked window's entry. The temp entry only reacts when it is selected in an
		/// accessory row, removing the accessory. Clicking the selected preset of an accessory row
		/// removes it instead of reselecting; data that is no part, preset or store item removes
		/// the part; a store item only clears the temp entry. Part rows then report to the
		/// controller and restyle.
		/// </summary>
		private void OnClothingSelect(WindowBase sender, UIMouseEventArgs args)
		{
			object tag = sender.Tag;
			ClothingThumbnail clothingThumbnail = tag as ClothingThumbnail;
			if (mTempWindowValid && clothingThumbnail.mIndex == mItems.Count - 1)
			{
				if ((clothingThumbnail.mState & WindowState.Active) != 0 && mRowController.IsAccessoryType(CASPart.BodyType))
				{
					mRowController.RemoveItem(CASPart.BodyType);
					mSelectedItem = -1;
					ClearTempItem();
					mRowController.OnRowInItemSelected(this, CASPart.BodyType);
					UpdateSelectedStates();
				}
				return;
			}
			if (clothingThumbnail.mData is CASPart)
			{
				CASPart cASPart = (CASPart)clothingThumbnail.mData;
				mRowController.SelectItem(cASPart, null);
				// A part whose key instance is 0 leaves nothing selected.
				mSelectedItem = ((cASPart.Key.InstanceId != 0L) ? clothingThumbnail.mIndex : -1);
			}
			else if (clothingThumbnail.mData is CASPartPreset)
			{
				CASPartPreset cASPartPreset = (CASPartPreset)clothingThumbnail.mData;
				if (mRowController.IsAccessoryType(CASPart.BodyType) && (clothingThumbnail.mState & WindowState.Active) != 0)
				{
					mRowController.RemoveItem(CASPart.BodyType);
					mSelectedItem = -1;
				}
				else
				{
					mRowController.SelectItem(cASPartPreset.mPart, cASPartPreset);
					mSelectedItem = clothingThumbnail.mIndex;
				}
			}
			else if (!(clothingThumbnail.mData is IFeaturedStoreItem))
			{
				mRowController.RemoveItem(CASPart.BodyType);
				mSelectedItem = -1;
			}
			ClearTempItem();
			if (mObjectOfInterest is CASPart)
			{
				mRowController.OnRowInItemSelected(this, CASPart.BodyType);
				UpdateSelectedStates();
			}
		}

		private void OnArrowButtonEffectFinished(WindowBase sender, UIHandledEventArgs args)
		{
			args.Handled = true;
		}

		/// <summary>
		/// The purchase runs as a one-shot simulator task given the grid window kept in the
		/// button's Tag; the button is disabled meanwhile so it cannot be clicked again.
		/// </summary>
		private void OnBuyButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			OneShotFunctionWithParams task = new OneShotFunctionWithParams(BuyTask, sender.Tag);
			Simulator.AddObject(task);
			sender.Enabled = false;
		}

		/// <summary>
		/// Buys the window's featured item; on success the window's child with ID 49, when present,
		/// is shown and the buy button stays disabled, otherwise the buy button is enabled again.
		/// </summary>
		private void BuyTask(object possibleStoreItemWindow)
		{
			Window window = possibleStoreItemWindow as Window;
			if (window != null)
			{
				ClothingThumbnail clothingThumbnail = window.Tag as ClothingThumbnail;
				if (clothingThumbnail != null)
				{
					IFeaturedStoreItem featuredStoreItem = clothingThumbnail.mData as IFeaturedStoreItem;
					if (featuredStoreItem != null)
					{
						Button button = window.GetChildByID(769u, true) as Button;
						WindowBase childByID = window.GetChildByID(49u, true);
						if (Responder.Instance.StoreUI.PurchaseFeaturedStoreItem(featuredStoreItem, button, childByID, null))
						{
							if (childByID != null)
							{
								childByID.Visible = true;
							}
							button.Enabled = false;
							return;
						}
					}
				}
			}
			window.GetChildByID(769u, true).Enabled = true;
		}

		/// <summary>
		/// While focused and enabled, the buy button swaps its price caption for its first child;
		/// losing focus restores the price and hides that child.
		/// </summary>
		private void OnBuyButtonFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.FocusChangeWindow == sender && sender.Enabled)
			{
				sender.Caption = string.Empty;
				WindowBase childByIndex = sender.GetChildByIndex(0u);
				childByIndex.Visible = true;
			}
		}

		private void OnBuyButtonFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.FocusChangeWindow == sender)
			{
				Window window = sender.Tag as Window;
				if (window != null)
				{
					ClothingThumbnail clothingThumbnail = window.Tag as ClothingThumbnail;
					if (clothingThumbnail != null)
					{
						IFeaturedStoreItem featuredStoreItem = clothingThumbnail.mData as IFeaturedStoreItem;
						if (featuredStoreItem != null)
						{
							sender.Caption = featuredStoreItem.PriceString;
							WindowBase childByIndex = sender.GetChildByIndex(0u);
							childByIndex.Visible = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// First worn part for the body type, or a default part when none is worn.
		/// </summary>
		private CASPart GetWornPart(BodyTypes bodyType)
		{
			List<CASPart> wornParts = Responder.Instance.CASModel.GetWornParts(bodyType);
			if (wornParts.Count > 0)
			{
				return wornParts[0];
			}
			return default(CASPart);
		}

		/// <summary>
		/// Part name for debug tooltips; empty for an invalid key.
		/// </summary>
		private string GetPartName(CASPart part)
		{
			if (part.Key == ResourceKey.kInvalidResourceKey)
			{
				return "";
			}
			return CASUtils.PartDataGetName(part.Key);
		}

		/// <summary>
		/// True when the window's left edge lies within the five home positions, spares included,
		/// not only on screen.
		/// </summary>
		private bool IsWindowVisible(WindowBase window)
		{
			float x = window.Area.TopLeft.x;
			return mGridPositions[0] <= x && x <= mGridPositions[kNumGridWindows - 1];
		}

		/// <summary>
		/// Ring helpers; with mOffset 2 the leftmost is window 2, leftmost visible 3, rightmost
		/// visible 0 and rightmost 1.
		/// </summary>
		private WindowBase GetLeftMostWindow()
		{
			return mGridWindows[mOffset];
		}

		private WindowBase GetLeftMostVisibleWindow()
		{
			return mGridWindows[(mOffset + 1) % kNumGridWindows];
		}

		private WindowBase GetRightMostWindow()
		{
			int slot = (mOffset + kNumGridWindows - 1) % kNumGridWindows;
			return mGridWindows[slot];
		}

		private WindowBase GetRightMostVisibleWindow()
		{
			int slot = (mOffset + kNumGridWindows - 2) % kNumGridWindows;
			return mGridWindows[slot];
		}

		/// <summary>
		/// Plays the hover effect forward (reverse false) or back; unless forced, a call matching
		/// the current state is skipped, so per-frame calls act only on change. Hovered windows get
		/// the highlight image and move to the front; on un-hover the image follows the Active
		/// flag.
		/// </summary>
		private void TriggerEffect(int index, bool reverse, bool force)
		{
			if (!force && mEffectPlaying[index] != reverse)
			{
				return;
			}
			WindowBase.EffectsList effectList = mGridWindows[index].EffectList;
			foreach (EffectBase item in effectList)
			{
				item.TriggerEffect(reverse);
			}
			mEffectPlaying[index] = !reverse;
			Window gridWindow = mGridWindows[index] as Window;
			StdDrawable stdDrawable = gridWindow.Drawable as StdDrawable;
			ClothingThumbnail clothingThumbnail = gridWindow.Tag as ClothingThumbnail;
			bool isActive = clothingThumbnail != null && (clothingThumbnail.mState & WindowState.Active) != 0;
			string restImage = isActive ? kActiveImage : kNormalImage;
			string imageName = reverse ? restImage : kHighlightImage;
			ResourceKey key = ResourceKey.CreatePNGKey(imageName, 0u);
			stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(key);
			if (!reverse)
			{
				gridWindow.MoveToFront();
				if (clothingThumbnail != null)
				{
					clothingThumbnail.mState |= WindowState.Highlighted;
				}
			}
			else if (clothingThumbnail != null)
			{
				clothingThumbnail.mState &= ~WindowState.Highlighted;
			}
		}

		/// <summary>
		/// Loads an entry into a window and stores it in the Tag. Store items get thumbnail, price
		/// button, sale badge and tooltip callback; presets get thumbnail, custom content icon and
		/// optional debug tooltip; a null-data entry shows the none-selected image at index 0, else
		/// the unsaved marker. Part rows mark the selected entry Active and show the remove overlay
		/// for accessories.
		/// </summary>
		private void SetWindowData(WindowBase window, object data, bool setPart)
		{
			ClothingThumbnail clothingThumbnail = data as ClothingThumbnail;
			// The window stops being the temp window unless it receives the last entry while the
			// placeholder exists.
			if (window == mTempWindow)
			{
				mTempWindow = null;
			}
			if (mTempWindowValid && clothingThumbnail.mIndex == mItems.Count - 1)
			{
				mTempWindow = window;
				mTempWindow.Tag = null;
			}
			Window thumbnailWindow = window.GetChildByID(33u, false) as Window;
			ImageDrawable imageDrawable = thumbnailWindow.Drawable as ImageDrawable;
			Window unsavedMarker = window.GetChildByID(40u, false) as Window;
			unsavedMarker.Visible = false;
			IFeaturedStoreItem featuredStoreItem = clothingThumbnail.mData as IFeaturedStoreItem;
			if (featuredStoreItem != null)
			{
				if (imageDrawable != null)
				{
					imageDrawable.Image = clothingThumbnail.mThumbnail;
					thumbnailWindow.Visible = true;
					thumbnailWindow.Invalidate();
				}
				CustomContentIcon customContentIcon = window.GetChildByID(35u, true) as CustomContentIcon;
				customContentIcon.Ep5AsBase = mIsEp5Base;
				window.GetChildByID(768u, true).Visible = true;
				window.CreateTooltipCallbackFunction = StoreItemCreateTooltip;
				Window saleBadge = window.GetChildByID(771u, true) as Window;
				saleBadge.Visible = featuredStoreItem.IsSale;
				Button button = window.GetChildByID(769u, true) as Button;
				button.Caption = featuredStoreItem.PriceString;
				button.Tag = window;
				// These handlers are set each time the window is loaded with a store item, and
				// any earlier ones are removed first so they are attached only once.
				button.Click -= OnBuyButtonClick;
				button.FocusAcquired -= OnBuyButtonFocusAcquired;
				button.FocusLost -= OnBuyButtonFocusLost;
				button.Click += OnBuyButtonClick;
				button.FocusAcquired += OnBuyButtonFocusAcquired;
				button.FocusLost += OnBuyButtonFocusLost;
			}
			else
			{
				CASPartPreset cASPartPreset = (CASPartPreset)clothingThumbnail.mData;
				if (cASPartPreset != null)
				{
					if (imageDrawable != null)
					{
						imageDrawable.Image = clothingThumbnail.mThumbnail;
						thumbnailWindow.Visible = true;
						thumbnailWindow.Invalidate();
					}
					if (CASController.Singleton.DebugTooltips)
					{
						window.TooltipText = GetPartName(cASPartPreset.mPart) + " [" + clothingThumbnail.mIndex + "]";
					}
					else
					{
						window.TooltipText = "";
					}
					CustomContentIcon customContentIcon = window.GetChildByID(35u, true) as CustomContentIcon;
					customContentIcon.Ep5AsBase = mIsEp5Base;
					customContentIcon.ContentType = UIUtils.GetCASCustomContentType(cASPartPreset.mPart.Key, cASPartPreset.mPresetId);
				}
				else
				{
					CustomContentIcon customContentIcon = window.GetChildByID(35u, true) as CustomContentIcon;
					customContentIcon.ContentType = ResourceKeyContentCategory.None;
					if (clothingThumbnail.mIndex == 0)
					{
						ResourceKey key = ResourceKey.CreatePNGKey("cas_clothing_none_selected", 0u);
						imageDrawable.Image = UIManager.LoadUIImage(key);
						thumbnailWindow.Visible = true;
					}
					else
					{
						unsavedMarker.Visible = true;
						thumbnailWindow.Visible = false;
					}
					thumbnailWindow.Invalidate();
				}
				// Wardrobe icon on preset windows of a part in the active wardrobe.
				if (mIsWardrobePart)
				{
					WindowBase childByID = window.GetChildByID(41u, true);
					if (childByID != null)
					{
						childByID.Visible = true;
					}
				}
				if (CASPart.Key != kInvalidCASPart.Key)
				{
					if (clothingThumbnail.mIndex == mSelectedItem)
					{
						clothingThumbnail.mState |= WindowState.Active;
						if ((clothingThumbnail.mState & WindowState.Highlighted) == 0)
						{
							Window gridWindow = window as Window;
							StdDrawable stdDrawable = gridWindow.Drawable as StdDrawable;
							ResourceKey key2 = ResourceKey.CreatePNGKey(kActiveImage, 0u);
							stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(key2);
							window.Invalidate();
						}
						WindowBase childByID2 = window.GetChildByID(39u, true);
						if (childByID2 != null && mRowController.IsAccessoryType(CASPart.BodyType))
						{
							childByID2.Visible = true;
						}
					}
					else
					{
						WindowBase childByID3 = window.GetChildByID(39u, true);
						if (childByID3 != null && mRowController.IsAccessoryType(CASPart.BodyType))
						{
							childByID3.Visible = false;
						}
					}
				}
			}
			window.Tag = data;
			window.Visible = true;
		}

		/// <summary>
		/// Tooltip callback for store item windows: a set tooltip when the product is a set, else
		/// an item tooltip; null for other windows.
		/// </summary>
		private Tooltip StoreItemCreateTooltip(Vector2 mousePosition, WindowBase parent, ref Vector2 tooltipPosition)
		{
			ClothingThumbnail clothingThumbnail = parent.Tag as ClothingThumbnail;
			if (clothingThumbnail != null)
			{
				IFeaturedStoreItem featuredStoreItem = clothingThumbnail.mData as IFeaturedStoreItem;
				if (featuredStoreItem != null)
				{
					uint featureItemProductIsASet = UserToolUtils.GetFeatureItemProductIsASet(featuredStoreItem.InstanceID);
					if (featureItemProductIsASet != 0)
					{
						return new FeaturedStoreSetTooltip(featuredStoreItem);
					}
					return new FeaturedStoreItemTooltip(featuredStoreItem);
				}
			}
			return null;
		}

		/// <summary>
		/// For a part, ObjectDesigner is set to it first; the base design is read from an XML
		/// resource with the part's instance and group and listed first only when valid and no
		/// default preset is set. Each valid preset AddPresetGridItem accepts follows; orderIndex
		/// counts only added entries, and one matching the worn design becomes the selection. Store
		/// lists are filtered on a copy and each item becomes an entry in order.
		/// </summary>
		private void AddClothingItemAndPresets(object objectOfInterest, bool allowTemp)
		{
			if (objectOfInterest is CASPart)
			{
				CASPart cASPart = (CASPart)objectOfInterest;
				int orderIndex = 0;
				ObjectDesigner.SetCASPart(cASPart.Key);
				CASPart wornPart = GetWornPart(cASPart.BodyType);
				mHasFilterableContent = false;
				mIsWardrobePart = Responder.Instance.CASModel.ActiveWardrobeContains(cASPart);
				ResourceKey key = new ResourceKey(cASPart.Key.InstanceId, 53690476u, cASPart.Key.GroupId);
				string baseDesign = Simulator.LoadXMLString(key);
				CASPartPreset cASPartPreset = new CASPartPreset(cASPart, baseDesign);
				string wornDesign = string.Empty;
				// wornDesignListed records whether the worn design already matches an entry. If none matches,
				// a temp entry is added so the worn look is still shown.
				bool wornDesignListed = true;
				if (wornPart.Key == cASPartPreset.mPart.Key)
				{
					wornDesign = Responder.Instance.CASModel.GetDesignPreset(wornPart);
					wornDesignListed = false;
				}
				if (cASPartPreset.Valid && ObjectDesigner.DefaultPresetId == uint.MaxValue)
				{
					if (cASPartPreset.mPart.Key == wornPart.Key && wornDesign != string.Empty && CASUtils.DesignPresetCompare(wornDesign, baseDesign))
					{
						mSelectedItem = mItems.Count;
						wornDesignListed = true;
					}
					if (AddPresetGridItem(cASPartPreset, orderIndex, uint.MaxValue))
					{
						orderIndex++;
					}
				}
				uint presetCount = CASUtils.PartDataNumPresets(cASPart.Key);
				for (int i = 0; i < presetCount; i++)
				{
					cASPartPreset = new CASPartPreset(cASPart, CASUtils.PartDataGetPresetId(cASPart.Key, (uint)i), CASUtils.PartDataGetPreset(cASPart.Key, (uint)i));
					if (cASPartPreset.Valid && AddPresetGridItem(cASPartPreset, orderIndex, (uint)i))
					{
						if (wornDesign != string.Empty && CASUtils.DesignPresetCompare(wornDesign, cASPartPreset.mPresetString))
						{
							mSelectedItem = mItems.Count - 1;
							wornDesignListed = true;
						}
						orderIndex++;
					}
				}
				if (mItems.Count > 0 && !wornDesignListed && allowTemp)
				{
					AddTempItem();
				}
			}
			else if (objectOfInterest is List<object>)
			{
				List<object> storeItems = new List<object>((List<object>)objectOfInterest);
				CASPuck.GetContentTypeFilter().FilterObjects(storeItems, out mHasFilterableContent);
				int itemIndex = 0;
				foreach (object item in storeItems)
				{
					IFeaturedStoreItem featuredStoreItem = item as IFeaturedStoreItem;
					ClothingThumbnail clothingThumbnail = new ClothingThumbnail();
					clothingThumbnail.mData = featuredStoreItem;
					clothingThumbnail.mIndex = itemIndex++;
					clothingThumbnail.mThumbnail = UIUtils.GetUIImageFromThumbnailKey(featuredStoreItem.ThumbKey);
					mItems.Add(clothingThumbnail);
				}
			}
		}

		/// <summary>
		/// Appends a preset entry and returns true, or false when its content type is disabled or
		/// the content filter rejects it. A null preset appends a null-data placeholder and returns
		/// false, as AddTempItem needs. Base designs, id uint.MaxValue, get thumbnail preset index
		/// -1, and added presets also go into the controller's PartPresetsList when it exists.
		/// </summary>
		private bool AddPresetGridItem(CASPartPreset preset, int orderIndex, uint presetIndex)
		{
			if (preset != null)
			{
				ResourceKeyContentCategory customContentType = UIUtils.GetCustomContentType(preset.mPart.Key, preset.mPresetId);
				if (UIUtils.IsContentTypeDisabled(customContentType))
				{
					return false;
				}
				if (CASPuck.GetContentTypeFilter().ObjectMatchesFilter(preset, ref mHasFilterableContent))
				{
					ThumbnailKey key = new ThumbnailKey(preset.mPart.Key, (preset.mPresetId != uint.MaxValue) ? ((int)preset.mPresetId) : (-1), (uint)preset.mPart.BodyType, (uint)preset.mPart.AgeGenderSpecies, ThumbnailSize.Medium);
					mRowController.PartPresetsList?.Add(preset);
					ClothingThumbnail clothingThumbnail = new ClothingThumbnail();
					clothingThumbnail.mData = preset;
					clothingThumbnail.mIndex = orderIndex;
					clothingThumbnail.mThumbnail = UIManager.GetCASThumbnailImage(key);
					mItems.Add(clothingThumbnail);
					return true;
				}
			}
			else
			{
				ClothingThumbnail clothingThumbnail = new ClothingThumbnail();
				clothingThumbnail.mData = null;
				clothingThumbnail.mIndex = orderIndex;
				mItems.Add(clothingThumbnail);
			}
			return false;
		}

		/// <summary>
		/// Sets or clears Active on each loaded window by comparing its index with mSelectedItem;
		/// the active image is used unless hovered, and the normal image only when no flag remains,
		/// so a hovered window keeps its highlight. Accessory rows show the remove overlay only on
		/// the selected window; untagged windows are left alone.
		/// </summary>
		private void UpdateSelectedStates()
		{
			for (int i = 0; i < kNumGridWindows; i++)
			{
				Window gridWindow = mGridWindows[i] as Window;
				ClothingThumbnail clothingThumbnail = gridWindow.Tag as ClothingThumbnail;
				StdDrawable stdDrawable = gridWindow.Drawable as StdDrawable;
				string imageName = null;
				if (clothingThumbnail != null)
				{
					WindowBase childByID = gridWindow.GetChildByID(39u, true);
					CASPart cASPart = CASPart;
					if (clothingThumbnail.mIndex == mSelectedItem)
					{
						clothingThumbnail.mState |= WindowState.Active;
						if ((clothingThumbnail.mState & WindowState.Highlighted) == 0)
						{
							imageName = kActiveImage;
						}
						if (cASPart.Key != kInvalidCASPart.Key && childByID != null && mRowController.IsAccessoryType(cASPart.BodyType))
						{
							childByID.Visible = true;
						}
					}
					else
					{
						clothingThumbnail.mState &= ~WindowState.Active;
						if (clothingThumbnail.mState == WindowState.Normal)
						{
							imageName = kNormalImage;
						}
						if (cASPart.Key != kInvalidCASPart.Key && childByID != null && mRowController.IsAccessoryType(cASPart.BodyType))
						{
							childByID.Visible = false;
						}
					}
				}
				if (imageName != null)
				{
					ResourceKey key = ResourceKey.CreatePNGKey(imageName, 0u);
					stdDrawable[DrawableBase.ControlStates.kNormal] = UIManager.LoadUIImage(key);
					gridWindow.Invalidate();
				}
			}
		}

		/// <summary>
		/// Appends the placeholder once and selects it; a second call only reselects it.
		/// </summary>
		private void AddTempItem()
		{
			if (!mTempWindowValid)
			{
				AddPresetGridItem(null, mItems.Count, 0u);
				mNumItems++;
			}
			mSelectedItem = mItems.Count - 1;
			mTempWindowValid = true;
		}

		/// <summary>
		/// Removes the placeholder at the end of mItems and hides its window; a row without focus
		/// claims the controller's TempFocusedRow, which Update releases once the temp window is
		/// gone.
		/// </summary>
		private void ClearTempItem()
		{
			if (mTempWindowValid)
			{
				int index = mItems.Count - 1;
				mItems.RemoveAt(index);
				mNumItems--;
				if (mTempWindow != null)
				{
					mTempWindow.Visible = false;
				}
				mTempWindowValid = false;
				if (mRowController.CurrentFocusedRow != this)
				{
					mRowController.TempFocusedRow = this;
				}
			}
		}
	}
}
