/*
 * Drives a table cell that shows a relationship either as a value bar with change arrows or as an
 * icon beside text. The constructor chooses the layout by whether the relationship text child
 * exists by ID. Setting Number tints the bar, sizes it around its centre and shows an up or down
 * arrow, whose Tag gates re-showing. With cheats enabled, dragging on the click window updates
 * Number live and raises RelationshipDragged with the final value on release.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.UI
{
	public class TableRelationshipController : CellController
	{
		public delegate void RelationshipDragHandler(TableRelationshipController sender, float value);
		private const float FILL_MAX_WIDTH = 70f;
		/// <summary>
		/// Fill tint for values of 0 and above; FILL_COLOR_NEG tints values below 0.
		/// </summary>
		private readonly Color FILL_COLOR_POS = new Color(4278251912u);
		private readonly Color FILL_COLOR_NEG = new Color(4293394525u);
		private Text mText;
		private Window mFillClipWindow;
		private Window mFillWindow;
		private Window mUpArrow;
		private Window mDownArrow;
		private Window mCheatClickWindow;
		/// <summary>
		/// Starts at -1000, below the -500 threshold in the Number setter, so the first value set
		/// shows no arrow.
		/// </summary>
		private float mNumber;
		/// <summary>
		/// Holds the clip window's position at construction; the bar is placed by offsets from it.
		/// </summary>
		private Vector2 mFillPosition;
		private Window mThumbnail;
		private Window mHolder;
		private WindowBase mBase;
		private bool mEnableCheats;
		private bool mDragging;
		private Object mTag;
		/// <summary>
		/// Consecutive IDs from 79789061, so CheatClickWindow is 79789066. The constructor looks up
		/// the same values as literals.
		/// </summary>
		private enum ControlIDs : int
		{
			RelationshipText = 79789061,
			FillClipWindow,
			FillWindow,
			UpArrow,
			DownArrow,
			CheatClickWindow
		}
		/// <summary>
		/// If a Text child with the relationship ID exists, the bar layout is used and its parts
		/// are found by ID. Otherwise the cell's own children are scanned for the icon layout.
		/// </summary>
		public TableRelationshipController(WindowBase window, bool enableCheats) : base(window)
		{
			mBase = window;
			mNumber = -1000f;
			mText = (window.GetChildByID(79789061u, true) as Text);
			if (mText != null)
			{
				mFillClipWindow = (window.GetChildByID(79789062u, true) as Window);
				if (mFillClipWindow != null)
				{
					mFillPosition = mFillClipWindow.Position;
				}
				mFillWindow = (window.GetChildByID(79789063u, true) as Window);
				mEnableCheats = enableCheats;
				mCheatClickWindow = (window.GetChildByID(79789066u, true) as Window);
				mUpArrow = (window.GetChildByID(79789064u, true) as Window);
				mDownArrow = (window.GetChildByID(79789065u, true) as Window);
				if (mUpArrow != null)
				{
					// A null Tag lets the Number setter show the arrow; OnArrowFade sets and
					// clears it.
					mUpArrow.Tag = null;
				}
				if (mDownArrow != null)
				{
					mDownArrow.Tag = null;
					return;
				}
			}
			else
			{
				mText = (window as Text);
				// Later children overwrite earlier ones. Each Text child becomes mText, and any
				// other child becomes the holder, whose first child Window, if present, is the
				// thumbnail; otherwise the child serves as both.
				for (uint childIndex = 0U; ; childIndex += 1U)
				{
					WindowBase childByIndex = window.GetChildByIndex(childIndex);
					if (childByIndex == null)
					{
						break;
					}
					Text childText = childByIndex as Text;
					if (childText != null)
					{
						mText = childText;
					}
					else
					{
						Window thumbnail = childByIndex.GetChildByIndex(0U) as Window;
						if (thumbnail != null)
						{
							mThumbnail = thumbnail;
							mHolder = (childByIndex as Window);
						}
						else
						{
							mThumbnail = (childByIndex as Window);
							mHolder = mThumbnail;
						}
					}
				}
			}
		}
		/// <summary>
		/// The fade handlers need both arrows. The drag handlers are attached only if cheats were
		/// enabled at construction, while the wheel handler is attached whenever the click window
		/// exists.
		/// </summary>
		public override void InitHandlers()
		{
			if (mUpArrow != null && mDownArrow != null)
			{
				mUpArrow.FadeTransitionFinished -= OnArrowFade;
				mDownArrow.FadeTransitionFinished -= OnArrowFade;
				mUpArrow.FadeTransitionFinished += OnArrowFade;
				mDownArrow.FadeTransitionFinished += OnArrowFade;
			}
			if (mCheatClickWindow != null)
			{
				if (mEnableCheats)
				{
					mCheatClickWindow.MouseDown -= CheatClickMouseDown;
					mCheatClickWindow.MouseUp -= CheatClickMouseUp;
					mCheatClickWindow.MouseMove -= CheatClickMouseMove;
					mCheatClickWindow.MouseDown += CheatClickMouseDown;
					mCheatClickWindow.MouseUp += CheatClickMouseUp;
					mCheatClickWindow.MouseMove += CheatClickMouseMove;
				}
				mCheatClickWindow.MouseWheel -= OnMouseWheel;
				mCheatClickWindow.MouseWheel += OnMouseWheel;
			}
		}
		public string Entry
		{
			get
			{
				return mText.Caption;
			}
			set
			{
				// Fires kForceUpdate only when the text actually changes.
				if (mText.Caption != value)
				{
					mText.Caption = value;
					FireCellChanged(UpdateFlags.kForceUpdate);
				}
			}
		}
		public float Number
		{
			get
			{
				return mNumber;
			}
			set
			{
				if (mNumber != value)
				{
					mBase.Tag = value;
					if (mFillWindow != null)
					{
						Color shadeColor = (value >= 0f) ? FILL_COLOR_POS : FILL_COLOR_NEG;
						mFillWindow.ShadeColor = shadeColor;
						Rect area = mFillClipWindow.Area;
						// A magnitude of 100 gives a width of 35 on either side of offset 35.
						// Value 60 gives width 21 starting at offset 35, so it extends right of
						// centre. Value -60 gives width 21 starting at 35 - 21 = 14, so it ends at
						// the centre.
						area.Width = System.Math.Abs(value) / 100f * 35f;
						mFillClipWindow.Area = area;
						if (value > 0f)
						{
							mFillClipWindow.Position = mFillPosition + new Vector2(35f, 0f);
						}
						else
						{
							mFillClipWindow.Position = mFillPosition + new Vector2(35f - area.Width, 0f);
						}
						// This block expects the clip window and both arrows whenever the fill
						// window exists. An arrow appears only after a real previous value, and
						// only while its Tag is null.
						if (mNumber > -500f)
						{
							if (mNumber < value && mUpArrow.Tag == null)
							{
								mUpArrow.Visible = true;
							}
							if (mNumber > value && mDownArrow.Tag == null)
							{
								mDownArrow.Visible = true;
							}
						}
					}
					mNumber = value;
					FireCellChanged(UpdateFlags.kForceUpdate);
				}
			}
		}
		/// <summary>
		/// Undefined clears the image. Other types load the key from RelationshipFunctions, and the
		/// thumbnail is then invalidated to redraw.
		/// </summary>
		public void SetRelationshipImage(LongTermRelationshipTypes ltrType, bool isPetToPetRel)
		{
			if (mThumbnail != null)
			{
				ImageDrawable imageDrawable = mThumbnail.Drawable as ImageDrawable;
				if (imageDrawable != null)
				{
					if (ltrType == LongTermRelationshipTypes.Undefined)
					{
						imageDrawable.Image = null;
					}
					else
					{
						ResourceKey lTRRelationshipImageKey = RelationshipFunctions.GetLTRRelationshipImageKey(ltrType, isPetToPetRel);
						imageDrawable.Image = UIManager.LoadUIImage(lTRRelationshipImageKey);
					}
					mThumbnail.Invalidate();
				}
			}
		}
		/// <summary>
		/// Only the icon layout has a thumbnail, so in the bar layout this does nothing. Without
		/// text the holder is centred on the origin, so a size of 20 gives -10 to 10 on both axes.
		/// </summary>
		public float ImageSize
		{
			set
			{
				if (mThumbnail != null)
				{
					if (mText == null)
					{
						mHolder.Area = new Rect(-(value / 2f), -(value / 2f), -(value / 2f) + value, -(value / 2f) + value);
						return;
					}
					mHolder.Area = new Rect(3f, -(value / 2f), 3f + value, -(value / 2f) + value);
					mText.Area = new Rect(value + 8f, 0f, 2f, 0f);
				}
			}
		}
		/// <summary>
		/// When a fade finishes on a visible arrow, the arrow is hidden and tagged true so Number
		/// won't show it again. A fade that finishes while the arrow is hidden clears the Tag.
		/// </summary>
		private void OnArrowFade(WindowBase sender, UIHandledEventArgs eventArgs)
		{
			if (sender.Visible)
			{
				sender.Visible = false;
				sender.Tag = true;
				return;
			}
			sender.Tag = null;
		}
		public override int CompareTo(object obj)
		{
			TableRelationshipController tableRelationshipController = obj as TableRelationshipController;
			if (tableRelationshipController != null)
			{
				// Negated, so higher values sort first.
				return -Number.CompareTo(tableRelationshipController.Number);
			}
			return 0;
		}
		/// <summary>
		/// Raised once, on mouse-up, with the final drag value. While it has no subscriber, the
		/// drag handlers do nothing.
		/// </summary>
		public event TableRelationshipController.RelationshipDragHandler RelationshipDragged;
		public object Tag
		{
			get
			{
				return mTag;
			}
			set
			{
				mTag = value;
			}
		}
		private void CheatClickMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// Dragging starts only with a HUD controller whose model has cheats on and a
			// RelationshipDragged subscriber. The mouse stays captured to the click window until
			// mouse-up releases it.
			if (HudController.Instance != null && HudController.Instance.Model.CheatsEnabled && RelationshipDragged != null)
			{
				UIManager.SetCaptureTarget(InputContext.kICMouse, mCheatClickWindow);
				mDragging = true;
				// During the drag only Number changes, which redraws the bar; the event waits for
				// release.
				Number = ComputeDragValue(eventArgs.MousePosition.x);
			}
		}
		private void CheatClickMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (mDragging && RelationshipDragged != null)
			{
				UIManager.ReleaseCapture(InputContext.kICMouse, mCheatClickWindow);
				mDragging = false;
				RelationshipDragged(this, ComputeDragValue(eventArgs.MousePosition.x));
			}
		}
		private void CheatClickMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (mDragging && RelationshipDragged != null)
			{
				Number = ComputeDragValue(eventArgs.MousePosition.x);
			}
		}
		/// <summary>
		/// Clamps the mouse x to the click window's width and maps it to -100..100. With width 140,
		/// x 105 gives 0.75 and so 50, and any x below 0 gives -100.
		/// </summary>
		private float ComputeDragValue(float x)
		{
			float fraction = x / mCheatClickWindow.Area.Width;
			if (fraction < 0f)
			{
				fraction = 0f;
			}
			if (fraction > 1f)
			{
				fraction = 1f;
			}
			return fraction * 200f - 100f;
		}
	}
}
