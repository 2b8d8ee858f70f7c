/*
 * Points at a control in the main window chosen by its ID, and can force that control into view.
 * Assigning ControlId first undoes the previous assignment: it re-shows windows it hid, re-hides
 * windows it showed and hides the old pointer. It then places the pointer holder at the target's
 * screen centre. One of four pointer windows is shown, chosen by the quarter of the main window
 * that centre lies in. PreInit must run first, since it creates the holder and both lists.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class WindowPointer : Window
	{
        protected enum ControlID : uint
        {
			kHighlightPointerWindows = 0x1C,
			kHighlightPointerUpperLeft = 0x1D,
			kHighlightPointerUpperRight = 0x1E,
			kHighlightPointerLowerLeft = 0x1F,
			kHighlightPointerLowerRight = 0x20
        }
        /// <summary>
        /// This child's origin is used as the target's far corner when the target reports a
        /// negative width or height.
        /// </summary>
        private const uint kBottomRightHot = 0x06708A90;

        private WindowBase mHighlightPointerHolder;
        private WindowBase mHighlightPointerWindow;

		/// <summary>
		/// These lists record each visibility change the pointer makes, so the next ControlId
		/// assignment can reverse exactly those changes.
		/// </summary>
		private List<WindowBase> mForceShowWindows;
		private List<WindowBase> mForceHideWindows;

		public WindowPointer(uint winHandle)
            : base(winHandle)
        {
        }

		public override void PreInit()
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("WindowPointer", 0);
			UIManager.LoadLayoutAndAddToWindow(layoutKey, this);
			mHighlightPointerHolder = GetChildByID((uint)ControlID.kHighlightPointerWindows, true);
			mForceShowWindows = new List<WindowBase>();
			mForceHideWindows = new List<WindowBase>();
			IgnoreMouse = true;
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public uint ControlId
		{
			set
			{
				foreach (var window in mForceHideWindows)
				{
					window.Visible = true;
				}
				mForceHideWindows.Clear();

				foreach (var window in mForceShowWindows)
				{
					window.Visible = false;
				}
				mForceShowWindows.Clear();

				if (mHighlightPointerWindow != null)
				{
					mHighlightPointerWindow.Visible = false;
					mHighlightPointerWindow = null;
				}
				// Assigning 0 only performs the reset above, which clears any current pointer.
				if (value != (uint)0)
				{
					Rect mainWindowArea = UIManager.GetMainWindow().Area;
					WindowBase windowByID = UIManager.GetMainWindow().GetChildByID(value, true);
					if(windowByID != null)
					{
						Vector2 coord = windowByID.WindowToScreen(new Vector2(0f, 0f));
						Vector2 other = windowByID.WindowToScreen(new Vector2(windowByID.Area.Width, windowByID.Area.Height));
						if ((windowByID.Area.Width < 0f) || (windowByID.Area.Height < 0f))
						{
							WindowBase child = windowByID.GetChildByID(kBottomRightHot, false);
							if (child != null)
							{
								other = child.WindowToScreen(new Vector2(0f, 0f));
							}
						}
						// The pointer centre is the midpoint of the two screen corners. For
						// example, corners (100,200) and (300,260) give (200,230).
						Vector2 shifted = new Vector2((coord.x + other.x) / 2f, (coord.y + other.y) / 2f);
						mHighlightPointerHolder.Position = ScreenToWindow(shifted);
						// With a 1024×768 main window, (200,230) lies left of 512 and above 384,
						// so the upper-left pointer is shown.
						if (shifted.x < (mainWindowArea.Width / 2f))
						{
							if (shifted.y < (mainWindowArea.Height / 2f))
							{
								mHighlightPointerWindow = mHighlightPointerHolder.GetChildByID((uint)ControlID.kHighlightPointerUpperLeft, false) as Window;
							}
							else
							{
								mHighlightPointerWindow = mHighlightPointerHolder.GetChildByID((uint)ControlID.kHighlightPointerLowerLeft, false) as Window;
							}
						}
						else if (shifted.y < (mainWindowArea.Height / 2f))
						{
							mHighlightPointerWindow = mHighlightPointerHolder.GetChildByID((uint)ControlID.kHighlightPointerUpperRight, false) as Window;
						}
						else
						{
							mHighlightPointerWindow = mHighlightPointerHolder.GetChildByID((uint)ControlID.kHighlightPointerLowerRight, false) as Window;
						}
						mHighlightPointerWindow.Visible = true;
						foreach (EffectBase effectBase in mHighlightPointerWindow.EffectList)
						{
							effectBase.TriggerEffect(false);
						}
						// Forcing applies only to this assignment's target; the changes it makes
						// are undone on the next one.
						if (mForceShow)
						{
							HideObstructive(value);
							MakeVisible(windowByID);
						}
					}
				}
			}
		}

		private bool mForceShow = true;
		public bool ForceShow
		{
			// The assigned value decides whether later targets are forced visible.
			set { mForceShow = value; }
			get { return mForceShow; }
		}

		/// <summary>
		/// Only the three listed IDs hide a window, and each hidden window is recorded so it is
		/// shown again on the next assignment. Any other ID changes nothing.
		/// </summary>
		private void HideObstructive(uint controlId)
		{
			switch (controlId)
			{
				case 0x8FEFFA01:
				case 0x8FEFFA02:
				case 0x8FEFFA03:
					WindowBase toolTips = UIManager.GetMainWindow().GetChildByID(0x8FEFFA05, true);
					if (toolTips != null)
					{
						mForceHideWindows.Add(toolTips);
						toolTips.Visible = false;
					}
					break;
				default:
					break;
			}
		}

		private void MakeVisible(WindowBase window)
		{
			// This walks from the target up through each parent. Only windows that were hidden are
			// shown and recorded, so windows that were already visible are left alone when the
			// pointer resets.
			for (; window != null; window = window.Parent)
			{
				if (!window.Visible)
				{
					window.Visible = true;
					mForceShowWindows.Add(window);
				}
			}
		}
	}
}
