/*
 * Adds an optional button to a thumbnail-and-text cell. It wires the button's click to a
 * caller-supplied handler and narrows the text area while the button shows.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableThumbAndTextWithButtonController : TableThumbAndTextController
	{
		private Button mButton;
		private bool mButtonVisible;
		private UIEventHandler<UIButtonClickEventArgs> mButtonHandler;
		public TableThumbAndTextWithButtonController(WindowBase window) : base(window)
		{
			// Uses the first Button child found; with none, mButton stays null.
			for (uint childIndex = 0U; ; childIndex += 1U)
			{
				WindowBase childByIndex = window.GetChildByIndex(childIndex);
				if (childByIndex == null)
				{
					break;
				}
				Button button = childByIndex as Button;
				if (button != null)
				{
					mButton = button;
					return;
				}
			}
		}
		/// <summary>
		/// Subscribes whatever ButtonCallback last stored, so set the callback before this call.
		/// The removal only detaches that same stored handler.
		/// </summary>
		public override void InitHandlers()
		{
			mButton.Click -= mButtonHandler;
			mButton.Click += mButtonHandler;
		}
		public bool ButtonVisible
		{
			get
			{
				return mButtonVisible;
			}
			set
			{
				// The width changes only when visibility flips. With text 200 wide and a 40-wide
				// button, showing the button gives 160 and hiding it restores 200.
				if (mButton != null)
				{
					Rect area = mText.Area;
					if (mButtonVisible && !value)
					{
						area.Width += mButton.Area.Width;
					}
					else if (!mButtonVisible)
					{
						if (value)
						{
							area.Width -= mButton.Area.Width;
						}
					}
					mText.Area = area;
					mButtonVisible = value;
					mButton.Visible = mButtonVisible;
				}
			}
		}
		public UIEventHandler<UIButtonClickEventArgs> ButtonCallback
		{
			set
			{
				mButtonHandler = value;
			}
		}
	}
}
