/*
 * Builds a modal family-tree dialog around one sim. It places thumbnail windows for two
 * generations of ancestors, the sim and spouse, the siblings, and two generations of descendants,
 * then joins them with connector image windows. Finally it fits the scroll area and dialog to the
 * thumbs and centres the dialog. RefreshTree clears everything and rebuilds from the static
 * mCurrentSim, and it runs again whenever a thumb is clicked. Layout drives the recursive
 * placement helpers, and those call ConnectSims, ConnectBoundsV and ConnectBoundsH to add line
 * pieces to mThumbParentWin. Every helper shares mSimTreeInfos, which holds one entry per
 * description for each refresh.
 */
using System;
using System.Collections.Generic;

using Sims3.UI.CAS;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class FamilyTreeDialog : ModalDialog
	{
		/// <summary>
		/// Non-null only while a dialog is running modally; Show checks it so a second dialog
		/// cannot be opened on top of the first.
		/// </summary>
		private static FamilyTreeDialog sDialog = null;

		/// <summary>
		/// Child windows looked up once in the constructor; RefreshTree and the layout helpers use
		/// them on every rebuild.
		/// </summary>
		private Text mNameText;
		private Window mThumbParentWin;
		private Text mFamilyTreeText;
		private Window mScrollWindow;

		/// <summary>
		/// Connector images loaded once in the constructor and reused for every corner and straight
		/// piece the connect helpers create.
		/// </summary>
		private UIImage CONNECTOR_IMAGE_CORNER_TOP_LEFT;
		private UIImage CONNECTOR_IMAGE_CORNER_TOP_RIGHT;
		private UIImage CONNECTOR_IMAGE_CORNER_BOTTOM_LEFT;
		private UIImage CONNECTOR_IMAGE_CORNER_BOTTOM_RIGHT;
		private UIImage CONNECTOR_IMAGE_HORIZONTAL;
		private UIImage CONNECTOR_IMAGE_VERTICAL;
		private UIImage CONNECTOR_IMAGE_HORIZONTAL_DOTTED;

		private const int kWinExportID = 1;

		private const string kLayoutName = "HUDSimologyFamilyTreeDialog";

		/// <summary>
		/// The sim at the centre of the tree. RefreshTree sets it, the OK handler clears it, and
		/// the static CurrentSim property exposes it without needing a dialog instance.
		/// </summary>
		private static IMiniSimDescription mCurrentSim = null;

		/// <summary>
		/// IDs of child windows in the dialog layout, passed to GetChildByID.
		/// </summary>
		private enum ControlID : uint
		{
			NameText = 0x6930700,
			InnerPanelWin = 0x6930701,
			OKButton = 0x6930702,
			ThumbParentWin = 0x6930703,
			FamilyTreeText = 0x6930704,
			ScrollWindow = 0x6930705,
		}

		/// <summary>
		/// Horizontal gap between neighbouring thumbs and vertical gap between generations; both
		/// feed every position computed in the layout helpers.
		/// </summary>
		private static readonly float X_DIST_BETWEEN_THUMBS = 15f;
		private static readonly float Y_DIST_BETWEEN_THUMBS = 37f;

		/// <summary>
		/// Lower limits for the dialog size, applied with Math.Max in RefreshTree.
		/// </summary>
		private static readonly float MIN_WIDTH = 339f;
		private static readonly float MIN_HEIGHT = 269f;

		/// <summary>
		/// BUFFER is the margin on each side of the scroll window inside the dialog; SCROLL_BUFFER
		/// is extra height added below the thumbs in the scroll window.
		/// </summary>
		private static readonly float BUFFER = 55f;
		private static readonly float SCROLL_BUFFER = 30f;

		/// <summary>
		/// Packed colour values for connector lines; GenericLayoutParents picks the couple bar
		/// colour from the first sim's PartnerType, and every other line uses the default.
		/// </summary>
		private const uint DEFAULT_RELATIONSHIP_COLOR = 0xff367cdd;
		private const uint FIANCE_COLOR = 0xffebd03e;
		private const uint BGFRIEND_COLOR = 0xffdb4dc5;

		/// <summary>
		/// Does nothing while a dialog is already open. sDialog is reset after StartModal so that a
		/// later call can open a fresh dialog.
		/// </summary>
		public static void Show(IMiniSimDescription sim)
		{
			if(sDialog == null)
			{
				sDialog = new FamilyTreeDialog(sim);
				sDialog.StartModal();
				sDialog = null;
			}
		}

		public static IMiniSimDescription CurrentSim
		{
			get
			{
				return mCurrentSim;
			}
		}

		/// <summary>
		/// Lookup table from description to thumb window and bounds for the current refresh; it is
		/// searched linearly by GetSimTreeInfo.
		/// </summary>
		private List<SimTreeInfo> mSimTreeInfos = new List<SimTreeInfo>();

		/// <summary>
		/// Setup runs only when the layout produced a window. The connector images must be loaded
		/// before RefreshTree, because the connect helpers use them while the first tree is built.
		/// </summary>
		public FamilyTreeDialog(Sims3.UI.CAS.IMiniSimDescription sim)
			: base(kLayoutName, kWinExportID, true, PauseMode.PauseSimulator, "OKCancelDialog")
		{
         if (mModalDialogWindow != null)
         {
            mNameText = mModalDialogWindow.GetChildByID((uint)ControlID.NameText, true) as Text;
            mThumbParentWin = mModalDialogWindow.GetChildByID((uint)ControlID.ThumbParentWin, true) as Window;
            mFamilyTreeText = mModalDialogWindow.GetChildByID((uint)ControlID.FamilyTreeText, true) as Text;
            mScrollWindow = mModalDialogWindow.GetChildByID((uint)ControlID.ScrollWindow, true) as Window;

            Button okButton = mModalDialogWindow.GetChildByID((uint)ControlID.OKButton, true) as Button;
            okButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnOKButtonClick);
            // Marks the OK button as the dialog's okay button for the ModalDialog base.
            OkayID = (uint)ControlID.OKButton;

            CONNECTOR_IMAGE_CORNER_TOP_LEFT = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("lines_upper_left_corner", 0u));
            CONNECTOR_IMAGE_CORNER_TOP_RIGHT = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("lines_upper_right_corner", 0u));
            CONNECTOR_IMAGE_CORNER_BOTTOM_LEFT = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("lines_lower_left_corner", 0u));
            CONNECTOR_IMAGE_CORNER_BOTTOM_RIGHT = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("lines_lower_right_corner", 0u));
            CONNECTOR_IMAGE_HORIZONTAL = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("lines_horizontal", 0u));
            CONNECTOR_IMAGE_VERTICAL = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("lines_vertical", 0u));
            CONNECTOR_IMAGE_HORIZONTAL_DOTTED = UIManager.LoadUIImage(ResourceKey.CreatePNGKey("dashed_lines", 0u));

            RefreshTree(sim);
         }
		}

		private void OnOKButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			eventArgs.Handled = true;

			// Clears the static centre sim so CurrentSim no longer reports a closed dialog's sim.
			mCurrentSim = null;
			EndDialog(eventArgs.ButtonID);
		}

		/// <summary>
		/// Finds an entry by reference equality on the description, optionally creating one that
		/// has no window yet. A null description always yields null, even when addIfNotPresent is
		/// set.
		/// </summary>
		private SimTreeInfo GetSimTreeInfo(IMiniSimDescription desc, bool addIfNotPresent)
		{
			if(desc != null)
			{
				foreach(SimTreeInfo info in mSimTreeInfos)
				{
					if(info.mSimDescription == desc)
					{
						return info;
					}
				}

				if(addIfNotPresent)
				{
					SimTreeInfo info = new SimTreeInfo(desc);
					mSimTreeInfos.Add(info);
					return info;
				}
			}

			return null;
		}

		/// <summary>
		/// Default lookup that creates a missing entry, so callers can assign mWin straight away.
		/// </summary>
		private SimTreeInfo GetSimTreeInfo(IMiniSimDescription desc)
		{
			return GetSimTreeInfo(desc, true);
		}

		/// <summary>
		/// Each thumb is a fresh instance of the thumb layout. Its position is in mThumbParentWin's
		/// coordinates, and clicking it re-centres the tree on that sim.
		/// </summary>
		private FamilyTreeThumb CreateFamilyTreeThumb(IMiniSimDescription desc, Vector2 pos)
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDSimologyFamilyTreeThumbItem", 0);
			Layout layout = UIManager.LoadLayout(layoutKey);
			FamilyTreeThumb thumb = layout.GetWindowByExportID(1) as FamilyTreeThumb;

			thumb.SimDescription = desc;
			thumb.Position = pos;

			mThumbParentWin.AddChild(thumb);

			thumb.Click += new UIEventHandler<UIButtonClickEventArgs>(OnFamilyTreeThumbClick);

         thumb.TooltipText = desc.FullName;

			return thumb;
		}

		/// <summary>
		/// Re-centring rebuilds the whole tree around the clicked thumb's sim.
		/// </summary>
		private void OnFamilyTreeThumbClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			FamilyTreeThumb thumb = sender as FamilyTreeThumb;
			if(thumb != null)
			{
				RefreshTree(thumb.SimDescription);
			}
		}

		/// <summary>
		/// Rebuilds the tree for sim. It clears old thumbs, lays out new ones around (0,0), shrinks
		/// the thumb container to their padded bounding box and shifts children into its local
		/// space. It then sizes the scroll window and dialog, positions the scroll window and
		/// centres the dialog in its parent.
		/// </summary>
		private void RefreshTree(IMiniSimDescription sim)
		{
			mCurrentSim = sim;

			mNameText.Caption = sim.FullName;
			// Old entries and windows must go first: the layout helpers only create a thumb for an
			// entry whose mWin is null, and connectors are always appended.
			mSimTreeInfos.Clear();

			mThumbParentWin.DestroyAllChildren();

			mThumbParentWin.Position = Vector2.Zero;

			Rect winArea = mModalDialogWindow.Area;

			// A zero-size area at the origin starts the union below, so the final bounds always
			// include (0,0).
			mThumbParentWin.Area = new Rect(mThumbParentWin.Position, mThumbParentWin.Position);

			int x = 0;
			int y = 0;

			// Places the centre sim's thumb at (0,0). Ancestors end up at negative y, and siblings
			// at negative x.
			Layout(x, y);

			int EXTRA_BUFFER_X = 5;
			int EXTRA_BUFFER_Y = 5;

			uint index = 0;

			// Grows a rectangle over every child thumb and connector. Example: children spanning
			// (-100,-150) to (200,120) give an area padded by 5, from (-105,-155) to (205,125).
			Rect unionedRect = mThumbParentWin.Area;
			WindowBase child = mThumbParentWin.GetChildByIndex(index);
			while(child != null)
			{
				unionedRect = Rect.Union(unionedRect, child.Area);
				child = mThumbParentWin.GetChildByIndex(++index);
			}

			mThumbParentWin.Area = new Rect(unionedRect.TopLeft - new Vector2(EXTRA_BUFFER_X, EXTRA_BUFFER_Y), unionedRect.BottomRight + new Vector2(EXTRA_BUFFER_X, EXTRA_BUFFER_Y));

			// After the area change, the container's position is the padded top-left. Subtracting
			// it moves each child into local coordinates; a child at (-100,-150) becomes (5,5).
			index = 0;
			child = mThumbParentWin.GetChildByIndex(index);
			while(child != null)
			{
				int left = (int)(child.Position.x - mThumbParentWin.Position.x);
				int top = (int)(child.Position.y - mThumbParentWin.Position.y);

				child.Position = new Vector2(left, top);

				child = mThumbParentWin.GetChildByIndex(++index);
			}

			// Keeps the container's size but puts it at the scroll window's origin, so its
			// BottomRight now equals its width and height.
			mThumbParentWin.Position = new Vector2(0, 0);

			Rect pr = UIManager.ScreenArea;
			float maxDivWidth = pr.Width - (2f * BUFFER);
			// The width is capped at the screen width less BUFFER on each side; the height is the
			// thumb area plus SCROLL_BUFFER.
			mScrollWindow.Area = new Rect(mThumbParentWin.Position, new Vector2(Math.Min(maxDivWidth, mThumbParentWin.Area.BottomRight.x), mThumbParentWin.Area.BottomRight.y + SCROLL_BUFFER));

			Rect scrollArea = mScrollWindow.Area;

			winArea = mModalDialogWindow.Area;
			// Example: a scroll width of 300 gives max(339, 300 + 110) = 410. The height adds the
			// header text's bottom, both margins and the scroll height.
			winArea.Width = Math.Max(MIN_WIDTH, scrollArea.Width + (2f * BUFFER));
			winArea.Height = Math.Max(MIN_HEIGHT, (mFamilyTreeText.Area.BottomRight.y + (2f * BUFFER)) + scrollArea.Height);

			mModalDialogWindow.Area = winArea;

			// Removes the header height so the vertical centring below only uses the space beneath
			// the family-tree text.
			winArea.Height = winArea.Height - mFamilyTreeText.Area.BottomRight.y;

			int scrollAreaWidth = (int)scrollArea.Width;
			int scrollAreaHeight = (int)scrollArea.Height;
			int windowWidth = (int)winArea.Width;
			int windowHeight = (int)winArea.Height;

			// Centres the scroll window horizontally. Vertically it is centred in the space below
			// the header, then pushed down by the header bottom less 15.
			x = (windowWidth - scrollAreaWidth) / 2;
			y = ((windowHeight - scrollAreaHeight) / 2) + (int)(mFamilyTreeText.Area.BottomRight.y - 15);

			// Converts the target top-left into a move relative to the scroll window's current
			// area.
			int offsetX = x - (int)scrollArea.TopLeft.x;
			int offsetY = y - (int)scrollArea.TopLeft.y;

			mScrollWindow.Position = new Vector2(mScrollWindow.Position.x + offsetX, mScrollWindow.Position.y + offsetY);

			// The centre sim's entry was made during Layout. Its thumb is highlighted and moved to
			// the front so it draws over the connectors added later.
			SimTreeInfo currentSimInfo = GetSimTreeInfo(mCurrentSim);
			currentSimInfo.mWin.SelectedThumb = true;
			currentSimInfo.mWin.MoveToFront();

			// Centres the dialog in its parent, rounding to whole units. Example: a 410-wide
			// dialog in a 1280-wide parent gets a left edge of 435.
			winArea = mModalDialogWindow.Area;
			Rect screenArea = mModalDialogWindow.Parent.Area;
			float w = winArea.BottomRight.x - winArea.TopLeft.x;
			float h = winArea.BottomRight.y - winArea.TopLeft.y;
			float swX = screenArea.BottomRight.x - screenArea.TopLeft.x;
			float swH = screenArea.BottomRight.y - screenArea.TopLeft.y;
			float smallX = (float)Math.Round((swX - w) / 2);
			float smallY = (float)Math.Round((swH - h) / 2);
			winArea.Set(smallX, smallY, smallX + w, smallY + h);
			mModalDialogWindow.Area = winArea;
		}

		/// <summary>
		/// Builds the whole tree in a fixed order. Ancestors come first, which also places the
		/// centre sim's thumb. Then come spouse, siblings and children, which position themselves
		/// from windows placed earlier. Last, any thumb with an unplaced relative is flagged.
		/// </summary>
		private void Layout(int x, int y)
		{
			// Level 2 places parents and grandparents, and it creates the centre sim's thumb at
			// (x, y).
			RecurseLayoutParents(x, y, GetSimTreeInfo(mCurrentSim), 2);

			SimTreeInfo spouseTreeInfo = null;
			if(mCurrentSim.CASGenealogy.ISpouse != null)
			{
				spouseTreeInfo = GetSimTreeInfo(mCurrentSim.CASGenealogy.ISpouse.IMiniSimDescription);
			}

			// True when the centre sim has at least one child not shared with the spouse. The
			// couple bar then starts two thirds across the sim's thumb instead of at its centre.
			bool hasFirstBornChild = false;

			if(spouseTreeInfo != null)
			{
				List<IMiniSimDescription> children = new List<IMiniSimDescription>();
				hasFirstBornChild = GetChildren(mCurrentSim, spouseTreeInfo.mSimDescription, ref children, true);
			}

			// The centre sim already has a window, so only the spouse is created, 15 to its right.
			// The result is the couple's bounds, or the sim's own area when there is no spouse.
			Rect parentBounds = GenericLayoutParents(x, y, GetSimTreeInfo(mCurrentSim), spouseTreeInfo, !hasFirstBornChild, true);

			IMiniSimDescription child1 = null;
			IMiniSimDescription child2 = null;

			GetParents(mCurrentSim, ref child1, ref child2);

			List<IMiniSimDescription> siblings = new List<IMiniSimDescription>();
			List<IMiniSimDescription> halfSiblings = new List<IMiniSimDescription>();

			foreach(IGenealogy sibling in mCurrentSim.CASGenealogy.ISiblings)
			{
				// A sibling counts as a half sibling when the genealogy says so, or when the sim
				// has two parents who are not each other's spouse; in that second case every
				// sibling is treated as a half sibling.
				if(mCurrentSim.CASGenealogy.IsHalfSibling(sibling) || ((mCurrentSim.CASGenealogy.IParents.Count > 1) && (mCurrentSim.CASGenealogy.IParents[0].ISpouse != mCurrentSim.CASGenealogy.IParents[1])))
				{
					halfSiblings.Add(sibling.IMiniSimDescription);
				}
				else
				{
					siblings.Add(sibling.IMiniSimDescription);
				}
			}

			// Siblings go leftward on the centre sim's row, one thumb width plus 15 per step. Full
			// siblings come nearest and half siblings beyond them.
			x = (int)GetSimTreeInfo(mCurrentSim).mWin.Position.x;

			SimTreeInfo treeInfo;

			foreach(IMiniSimDescription sib in siblings)
			{
				x -= (int)(FamilyTreeThumb.kRegularArea.x + X_DIST_BETWEEN_THUMBS);

				treeInfo = GetSimTreeInfo(sib);
				treeInfo.mWin = CreateFamilyTreeThumb(sib, new Vector2(x, y));
				treeInfo.mBottomBounds = treeInfo.mWin.Area;
			}

			foreach(IMiniSimDescription sib in halfSiblings)
			{
				x -= (int)(FamilyTreeThumb.kRegularArea.x + X_DIST_BETWEEN_THUMBS);

				treeInfo = GetSimTreeInfo(sib);
				treeInfo.mWin = CreateFamilyTreeThumb(sib, new Vector2(x, y));
				treeInfo.mBottomBounds = treeInfo.mWin.Area;
			}

			Rect rect;

			Window cornerWindow;
			Window lineWindow;

			Rect cwArea;

			IMiniSimDescription last = null;

			// The last full sibling is the farthest left, so a bar above from the centre sim to it
			// spans every full sibling.
			if(siblings.Count > 0)
			{
				last = siblings[siblings.Count - 1];

				if(last != mCurrentSim)
				{
					rect = ConnectSims(GetSimTreeInfo(mCurrentSim), GetSimTreeInfo(last), true, true, true, new Color(DEFAULT_RELATIONSHIP_COLOR));
					foreach(IMiniSimDescription desc in siblings)
					{
						// Each middle sibling gets a drop line from the bar's top edge down to its
						// thumb; cwArea is collapsed to zero height at that edge.
						if((desc != last) && (desc != mCurrentSim))
						{
							treeInfo = GetSimTreeInfo(desc);
							cwArea = treeInfo.mWin.Area;
							cwArea.TopLeft = new Vector2(cwArea.TopLeft.x, rect.TopLeft.y);
							cwArea.BottomRight = new Vector2(cwArea.BottomRight.x, rect.TopLeft.y);

							ConnectBoundsV(cwArea, treeInfo.mWin.Area, new Color(DEFAULT_RELATIONSHIP_COLOR));
						}
					}
				}
			}

			// Half siblings get only a corner piece above the thumb and a 10-wide dotted stub,
			// with no line to any other thumb.
			foreach(IMiniSimDescription desc in halfSiblings)
			{
				treeInfo = GetSimTreeInfo(desc);

				cornerWindow = LoadCornerPiece(CONNECTOR_IMAGE_CORNER_TOP_LEFT);
				lineWindow = LoadStraightPiece(CONNECTOR_IMAGE_HORIZONTAL_DOTTED);

				cornerWindow.Position = new Vector2(treeInfo.mWin.Position.x + ((treeInfo.mWin.Area.Width - cornerWindow.Area.Width) / 2), treeInfo.mWin.Position.y - cornerWindow.Area.Height);
				lineWindow.Position = new Vector2(cornerWindow.Area.BottomRight.x, (cornerWindow.Area.TopLeft.y + 1));

				cwArea = lineWindow.Area;
				cwArea.Width = 10;
				lineWindow.Area = cwArea;

				mThumbParentWin.AddChild(cornerWindow);
				mThumbParentWin.AddChild(lineWindow);
			}

			// Children hang from the bottom of the centre sim's thumb.
			x = (int)parentBounds.TopLeft.x;
			y = (int)GetSimTreeInfo(mCurrentSim).mWin.Area.BottomRight.y;

			if(spouseTreeInfo != null)
			{
				// With a spouse, the shared children start under the couple's centre: the left
				// edge plus half of the couple width minus one thumb width.
				x = (int)(parentBounds.TopLeft.x + ((parentBounds.Width - FamilyTreeThumb.kRegularArea.x) / 2));
			}

			// First pass: growing right, level 2 (children and grandchildren). With a spouse only
			// shared children are used; without one, all of the sim's children.
			RecurseLayoutChildren(x, y, GetSimTreeInfo(mCurrentSim), spouseTreeInfo, 2, true, false);

			if(spouseTreeInfo != null)
			{
				// Second pass with notWithParent2 set: children of the sim not shared with the
				// spouse. These grow leftward from half a thumb in from the couple's left edge.
				x = (int)(parentBounds.TopLeft.x + (FamilyTreeThumb.kRegularArea.x / 2));
				RecurseLayoutChildren(x, y, GetSimTreeInfo(mCurrentSim), spouseTreeInfo, 2, false, true);
			}

			// Flags each placed sim that has a parent, spouse, sibling or child without an entry
			// in this tree, so its thumb shows that more relatives exist.
			foreach(SimTreeInfo info in mSimTreeInfos)
			{
				bool allConnected = true;

				if(allConnected && (info.mSimDescription.CASGenealogy.IParents.Count > 0))
				{
					SimTreeInfo parentInfo = GetSimTreeInfo(info.mSimDescription.CASGenealogy.IParents[0].IMiniSimDescription, false);

					allConnected &= (parentInfo != null) && mSimTreeInfos.Contains(parentInfo);
				}

				if(allConnected && (info.mSimDescription.CASGenealogy.IParents.Count > 1))
				{
					SimTreeInfo parentInfo = GetSimTreeInfo(info.mSimDescription.CASGenealogy.IParents[1].IMiniSimDescription, false);

					allConnected &= (parentInfo != null) && mSimTreeInfos.Contains(parentInfo);
				}

				if(allConnected && (info.mSimDescription.CASGenealogy.ISpouse != null))
				{
					SimTreeInfo spouseInfo = GetSimTreeInfo(info.mSimDescription.CASGenealogy.ISpouse.IMiniSimDescription, false);

					allConnected &= (spouseInfo != null) && mSimTreeInfos.Contains(spouseInfo);
				}

				if(allConnected && (info.mSimDescription.CASGenealogy.ISiblings.Count > 0))
				{
					foreach(IGenealogy sibling in info.mSimDescription.CASGenealogy.ISiblings)
					{
						SimTreeInfo siblingInfo = GetSimTreeInfo(sibling.IMiniSimDescription, false);

						allConnected &= (siblingInfo != null) && mSimTreeInfos.Contains(siblingInfo);
					}
				}

				if(allConnected && (info.mSimDescription.CASGenealogy.IChildren.Count > 0))
				{
					foreach(IGenealogy child in info.mSimDescription.CASGenealogy.IChildren)
					{
						SimTreeInfo childInfo = GetSimTreeInfo(child.IMiniSimDescription, false);

						allConnected &= (childInfo != null) && mSimTreeInfos.Contains(childInfo);
					}
				}

				if(!allConnected)
				{
					info.mWin.ShowMoreInfo = true;
				}
			}
		}

		/// <summary>
		/// Places child's ancestors recursively and then child itself at row y. It returns bounds
		/// covering the child's thumb and the nearest placed row of parents. At level 1 the parents
		/// are placed as a pair. Above that, each parent's subtree is built first, with parent2's
		/// subtree to the right of parent1's bounds.
		/// </summary>
		private Rect RecurseLayoutParents(int x, int y, SimTreeInfo child, int recurseLevel)
		{
			IMiniSimDescription parent1Desc, parent2Desc;
			parent1Desc = null;
			parent2Desc = null;

			Rect bounds = new Rect(x, y, x, y);

			// GetParents succeeds only when there is at least one parent, and the first parent is
			// then non-null; parent2 may still be null.
			if(GetParents(child.mSimDescription, ref parent1Desc, ref parent2Desc))
			{
				// Parents sit one thumb height plus 37 above the child's row.
				int parentY = (int)(y - FamilyTreeThumb.kRegularArea.y - Y_DIST_BETWEEN_THUMBS);
				if(recurseLevel == 1)
				{
					bounds = GenericLayoutParents(x, parentY, GetSimTreeInfo(parent1Desc), GetSimTreeInfo(parent2Desc));
				}
				else
				{
					Rect parent1Bounds = new Rect(x, parentY, x, parentY);
					if(parent1Desc != null)
					{
						parent1Bounds = RecurseLayoutParents(x, parentY, GetSimTreeInfo(parent1Desc), recurseLevel - 1);
					}

					if(parent2Desc != null)
					{
						int parent2X = (int)(parent1Bounds.BottomRight.x + X_DIST_BETWEEN_THUMBS);
						RecurseLayoutParents(parent2X, parentY, GetSimTreeInfo(parent2Desc), recurseLevel - 1);
					}

					// Both parents already have windows from the recursion, so the zero
					// coordinates are ignored; this call only draws the couple bar and measures
					// the pair.
					bounds = GenericLayoutParents(0, 0, GetSimTreeInfo(parent1Desc), GetSimTreeInfo(parent2Desc));
				}
			}

			SimTreeInfo childInfo = child as SimTreeInfo;

			int offset = (int)bounds.TopLeft.x;
			if((parent1Desc != null) && (parent2Desc != null))
			{
				// Centres the child's thumb under two parents. Example: bounds from 0 to 215 with
				// a 100-wide thumb give (int)(0 + 57.5) = 57.
				offset = (int)(bounds.TopLeft.x + ((bounds.Width - FamilyTreeThumb.kRegularArea.x) / 2));
			}
			childInfo.mWin = CreateFamilyTreeThumb(childInfo.mSimDescription, new Vector2(offset, y));

			childInfo.mBottomBounds = childInfo.mWin.Area;

			if((parent1Desc != null) || (parent2Desc != null))
			{
				// A married couple gets a single line down from the bar. Otherwise each parent
				// gets its own elbow connector, which lands off-centre on the side facing that
				// parent.
				if((parent1Desc != null) && (parent2Desc != null) && AreMarried(parent1Desc, parent2Desc))
				{
					ConnectBoundsV(bounds, childInfo.mWin.Area, new Color(DEFAULT_RELATIONSHIP_COLOR));
				}
				else
				{
					if(parent1Desc != null)
					{
						ConnectSims(GetSimTreeInfo(parent1Desc), childInfo, false, true, false, new Color(DEFAULT_RELATIONSHIP_COLOR));
					}
					if(parent2Desc != null)
					{
						ConnectSims(GetSimTreeInfo(parent2Desc), childInfo, false, true, false, new Color(DEFAULT_RELATIONSHIP_COLOR));
					}
				}
			}

			bounds = Rect.Union(bounds, childInfo.mWin.Area);

			return bounds;
		}

		/// <summary>
		/// Pair layout where both ends of a couple bar sit at thumb centres.
		/// </summary>
		private Rect GenericLayoutParents(int x, int y, SimTreeInfo simA, SimTreeInfo simB)
		{
			return GenericLayoutParents(x, y, simA, simB, true, true);
		}

		/// <summary>
		/// Places simA at (x, y) and simB 15 to the right of simA's right edge. A sim that already
		/// has a window keeps it, so this also just joins sims that were placed earlier. It returns
		/// the pair's bounds, the single sim's area, or a zero-size rect at x when both are null.
		/// </summary>
		private Rect GenericLayoutParents(int x, int y, SimTreeInfo simA, SimTreeInfo simB, bool fromHalf, bool toHalf)
		{
			if(simA != null)
			{
				if(simA.mWin == null)
				{
					simA.mWin = CreateFamilyTreeThumb(simA.mSimDescription, new Vector2(x, y));
					simA.mBottomBounds = simA.mWin.Area;
				}

				Rect simAArea = simA.mWin.Area;
				x = (int)simAArea.BottomRight.x;
			}

			if(simB != null)
			{
				x += (int)X_DIST_BETWEEN_THUMBS;

				if(simB.mWin == null)
				{
					simB.mWin = 	CreateFamilyTreeThumb(simB.mSimDescription, new Vector2(x, y));
					simB.mBottomBounds = simB.mWin.Area;
				}

				x = (int)simB.mWin.Area.BottomRight.x;
			}

			Rect bounds = new Rect(x, y, x, y);

			// A married pair is joined by a bar below the thumbs, coloured by simA's partner type.
			if(AreMarried(simA != null ? simA.mSimDescription : null, simB != null ? simB.mSimDescription : null))
			{
				Color barColor = new Color(DEFAULT_RELATIONSHIP_COLOR);
				PartnerType pt = simA.mSimDescription.CASGenealogy.PartnerType;

				if(pt == PartnerType.Fiance)
				{
					barColor = new Color(FIANCE_COLOR);
				}
				else if(pt == PartnerType.BGFriend)
				{
					barColor = new Color(BGFRIEND_COLOR);
				}

				bounds = ConnectSims(simA, simB, false, fromHalf, toHalf, barColor);

				bounds = Rect.Union(bounds, simA.mWin.Area);
				bounds = Rect.Union(bounds, simB.mWin.Area);

				// Each sim's bottom bounds are extended down to the bar, so RecurseLayoutChildren
				// starts the line to shared children below the bar and not from the thumb.
				simA.mBottomBounds = Rect.Union(simA.mBottomBounds, bounds);
				simB.mBottomBounds = Rect.Union(simB.mBottomBounds, bounds);
			}
			else if((simA != null) && (simB != null))
			{
				bounds = Rect.Union(simA.mWin.Area, simB.mWin.Area);
			}

			if((simA == null) || (simB == null))
			{
				if(simA != null)
				{
					bounds = simA.mWin.Area;
				}
				else if(simB != null)
				{
					bounds = simB.mWin.Area;
				}
			}

			return bounds;
		}

		/// <summary>
		/// Places descendants below a parent or couple, one row per level, and returns the bounds
		/// of everything it placed. Level 0 stops and returns a zero-size rect at (x, y). Each
		/// child's own children are placed before the next sibling, so siblings are pushed apart by
		/// their subtrees.
		/// </summary>
		private Rect RecurseLayoutChildren(int x, int y, SimTreeInfo parent1, SimTreeInfo parent2,
			int recurseLevel, bool growXPositive, bool notWithParent2)
		{
			Rect ret = new Rect(x, y, x, y);

			if(recurseLevel == 0)
			{
				return ret;
			}

			// y is the bottom of the parent thumb, so the child row starts 37 lower.
			int childY = (int)(y + Y_DIST_BETWEEN_THUMBS);
			int childX = x;

			List<IMiniSimDescription> childList = new List<IMiniSimDescription>();
			if(GetChildren(parent1 != null ? parent1.mSimDescription : null,
				parent2 != null ? parent2.mSimDescription : null, ref childList, notWithParent2))
			{
				SimTreeInfo child1 = null;
				SimTreeInfo child2 = null;

				Rect childBounds = new Rect(x, childY, x, childY);

				// Growing right, each child starts at the running right edge; growing left, one
				// thumb width before the left edge. Example: starting at x = 0 with width W, the
				// first child is at 0 and the next at W + 15 when it has no children of its own.
				foreach(IMiniSimDescription child in childList)
				{
					// child1 ends as the first child placed and child2 as the last; with leftward
					// growth child1 is the rightmost.
					if(child1 == null)
					{
						child1 = GetSimTreeInfo(child);
					}

					child2 = GetSimTreeInfo(child);

					if(growXPositive)
					{
						childX = (int)childBounds.BottomRight.x;
					}
					else
					{
						childX = (int)(childBounds.TopLeft.x - FamilyTreeThumb.kRegularArea.x);
					}

					SimTreeInfo childSimTreeInfo = GetSimTreeInfo(child);
					childSimTreeInfo.mWin = CreateFamilyTreeThumb(childSimTreeInfo.mSimDescription, new Vector2(childX, childY));
					childSimTreeInfo.mBottomBounds = childSimTreeInfo.mWin.Area;
					childBounds = Rect.Union(childBounds, childSimTreeInfo.mWin.Area);

					// Recurses with this child as the only parent, so all of its children are used
					// regardless of the other parent.
					Rect subChildBounds = RecurseLayoutChildren(childX, (int)childSimTreeInfo.mWin.Area.BottomRight.y, childSimTreeInfo, null, recurseLevel - 1, growXPositive, false);

					childBounds = Rect.Union(childBounds, subChildBounds);

					// Adds the 15 gap on the growth side before the next child is placed.
					if(growXPositive)
					{
						childBounds = new Rect(childBounds.TopLeft, new Vector2(childBounds.BottomRight.x + X_DIST_BETWEEN_THUMBS, childBounds.BottomRight.y));
					}
					else
					{
						childBounds = new Rect(new Vector2(childBounds.TopLeft.x - X_DIST_BETWEEN_THUMBS, childBounds.TopLeft.y), childBounds.BottomRight);
					}
				}

				if(child1 != null)
				{
					// For shared children of a couple, a single line runs from below the couple
					// bar to the first child at the child's centre. Otherwise an elbow runs from
					// parent1, with its end points chosen by whether a second parent is involved.
					if(parent1 != null && parent2 != null && !notWithParent2)
					{
						Rect cwArea = child1.mWin.Area;
						cwArea.TopLeft = new Vector2(cwArea.TopLeft.x, parent1.mBottomBounds.BottomRight.y);
						cwArea.BottomRight = new Vector2(cwArea.BottomRight.x, parent1.mBottomBounds.BottomRight.y);

						ConnectBoundsV(cwArea, child1.mWin.Area, new Color(DEFAULT_RELATIONSHIP_COLOR));
					}
					else
					{
						ConnectSims(parent1, child1, false, parent2 == null, notWithParent2 || (parent2 == null), new Color(DEFAULT_RELATIONSHIP_COLOR));
					}
				}

				// With two or more children, a bar above runs from first to last child, and every
				// middle child gets a drop line from the bar.
				if(child1 != child2)
				{
					Rect cwArea = ConnectSims(child1, child2, true, true, true, new Color(DEFAULT_RELATIONSHIP_COLOR));
					foreach(IMiniSimDescription child in childList)
					{
						SimTreeInfo ch = GetSimTreeInfo(child);
						if(ch != child1 && ch != child2)
						{
							Rect chBounds = ch.mWin.Area;
							chBounds.TopLeft = new Vector2(chBounds.TopLeft.x, cwArea.TopLeft.y);
							chBounds.BottomRight = new Vector2(chBounds.BottomRight.x, cwArea.TopLeft.y);

							ConnectBoundsV(chBounds, ch.mWin.Area, new Color(DEFAULT_RELATIONSHIP_COLOR));
						}
					}
				}

				ret = childBounds;
			}

			return ret;
		}

		/// <summary>
		/// Compares by reference with parent1Desc's spouse. parent1Desc must not be null.
		/// </summary>
		private bool AreMarried(IMiniSimDescription parent1Desc, IMiniSimDescription parent2Desc)
		{
			return (parent1Desc.CASGenealogy.ISpouse != null) && (parent1Desc.CASGenealogy.ISpouse.IMiniSimDescription == parent2Desc);
		}

		/// <summary>
		/// Reads at most the first two parents. It leaves the ref arguments untouched when they are
		/// missing and returns true only when at least one parent exists.
		/// </summary>
		private bool GetParents(IMiniSimDescription child, ref IMiniSimDescription parent1, ref IMiniSimDescription parent2)
		{
			bool foundOne = false;

			if(child != null)
			{
				List<IGenealogy> parents = child.CASGenealogy.IParents;

				if(parents.Count > 0)
				{
					parent1 = (parents[0] as IGenealogy).IMiniSimDescription;
					foundOne = true;
				}

				if(parents.Count > 1)
				{
					parent2 = (parents[1] as IGenealogy).IMiniSimDescription;
				}
			}

			return foundOne;
		}

		/// <summary>
		/// Collects children in parent1's order. With two parents it returns true only when
		/// something was added. With parent1 alone it returns true even for an empty list. It
		/// returns false whenever parent1 is null.
		/// </summary>
		private bool GetChildren(IMiniSimDescription parent1, IMiniSimDescription parent2, ref List<IMiniSimDescription> childList, bool notWithParent2)
		{
			bool foundOne = false;

			List<IMiniSimDescription> parent1ChildList = new List<IMiniSimDescription>();
			List<IMiniSimDescription> parent2ChildList = new List<IMiniSimDescription>();

			if(parent1 != null)
			{
				foreach(IGenealogy child in parent1.CASGenealogy.IChildren)
				{
					parent1ChildList.Add(child.IMiniSimDescription);
				}

				if(parent2 != null)
				{
					foreach(IGenealogy child in parent2.CASGenealogy.IChildren)
					{
						parent2ChildList.Add(child.IMiniSimDescription);
					}
				}

				// If present, make a list of shared children
				if(parent1 != null && parent2 != null)
				{
					// if only the first level of siblings are allowd to be non-shared children
					// then seperate them
					if(notWithParent2)
					{
						foreach(IMiniSimDescription descA in parent1ChildList)
						{
							if(!(parent2ChildList.Contains(descA)))
							{
								foundOne = true;
								childList.Add(descA);
							}
						}
					}
					else
					{
						foreach(IMiniSimDescription descA in parent1ChildList)
						{
							if(parent2ChildList.Contains(descA))
							{
								foundOne = true;
								childList.Add(descA);
							}
						}
					}
				}
				// Otherwise, use the child list of the parent
				else if(parent1 != null)
				{
					childList.AddRange(parent1ChildList);
					foundOne = true;
				}
				else if(parent2 != null)
				{
					childList.AddRange(parent2ChildList);
					foundOne = true;
				}
			}

			return foundOne;
		}

		/// <summary>
		/// Returns a new, unattached corner window showing image; the caller must add it to
		/// mThumbParentWin. Invalidate makes the new image draw.
		/// </summary>
		private Window LoadCornerPiece(UIImage image)
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAFCornerConnector", 0);
			Layout layout = UIManager.LoadLayout(layoutKey);
			Window window = layout.GetWindowByExportID(1) as Window;

			(window.Drawable as ImageDrawable).Image = image;
			window.Invalidate();

			return window;
		}

		/// <summary>
		/// Same as LoadCornerPiece but with the straight connector layout, which callers resize to
		/// the needed length.
		/// </summary>
		private Window LoadStraightPiece(UIImage image)
		{
			ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("CAFStraightConnector", 0);
			Layout layout = UIManager.LoadLayout(layoutKey);
			Window window = layout.GetWindowByExportID(1) as Window;

			(window.Drawable as ImageDrawable).Image = image;
			window.Invalidate();

			return window;
		}

		/// <summary>
		/// Overload where both ends of the connector sit off-centre, toward the other thumb.
		/// </summary>
		private Rect ConnectSims(SimTreeInfo simA, SimTreeInfo simB, bool above, Color barColor)
		{
			return ConnectSims(simA, simB, above, false, false, barColor);
		}

		/// <summary>
		/// Joins two thumbs and returns the rect of the last line piece it added, or Rect.Empty
		/// when a window is missing. It first reorders so simA is higher, or left of simB on the
		/// same row, swapping fromHalf and toHalf along with the sims.
		/// </summary>
		private Rect ConnectSims(SimTreeInfo simA, SimTreeInfo simB, bool above, bool fromHalf, bool toHalf, Color barColor)
		{
			if(simA.mWin != null && simB.mWin != null && mThumbParentWin != null)
			{
				Rect aArea = simA.mWin.Area;
				Rect bArea = simB.mWin.Area;

				if(aArea.TopLeft.y > bArea.TopLeft.y)
				{
					return ConnectSims(simB, simA, above, toHalf, fromHalf, barColor);
				}
				else if(aArea.TopLeft.y < bArea.TopLeft.y)
				{
					UIImage cornerALayout = null;
					UIImage cornerBLayout = null;

					int am = 0;
					int bm = 0;

					// Anchors lean toward each other. Each end sits at the thumb centre when its
					// half flag is set, otherwise a third of the way in from the side facing the
					// other thumb. Example: a 90-wide thumb at x = 0 gives 45, or 60 when facing
					// right, or 30 when facing left.
					if(aArea.TopLeft.x < bArea.TopLeft.x)
					{

						cornerALayout = CONNECTOR_IMAGE_CORNER_BOTTOM_LEFT;
						cornerBLayout = CONNECTOR_IMAGE_CORNER_TOP_RIGHT;

						if(fromHalf)
						{
							am = (int)(simA.mWin.Position.x + (aArea.Width / 2));
						}
						else
						{
							am = (int)(simA.mWin.Position.x + ((aArea.Width * 2) / 3));
						}

						if(toHalf)
						{
							bm = (int)(simB.mWin.Position.x + (bArea.Width / 2));
						}
						else
						{
							bm = (int)(simB.mWin.Position.x + (bArea.Width / 3));
						}
					}
					else if(aArea.TopLeft.x > bArea.TopLeft.x)
					{
						cornerALayout = CONNECTOR_IMAGE_CORNER_BOTTOM_RIGHT;
						cornerBLayout = CONNECTOR_IMAGE_CORNER_TOP_LEFT;

						if(fromHalf)
						{
							am = (int)(simA.mWin.Position.x + (aArea.Width / 2));
						}
						else
						{
							am = (int)(simA.mWin.Position.x + (aArea.Width / 3));
						}

						if(toHalf)
						{
							bm = (int)(simB.mWin.Position.x + (bArea.Width / 2));
						}
						else
						{
							bm = (int)(simB.mWin.Position.x + ((bArea.Width * 2) / 3));
						}
					}

					if(aArea.TopLeft.x != bArea.TopLeft.x)
					{
						Window cornerAWindow = LoadCornerPiece(cornerALayout);
						Window cornerBWindow = LoadCornerPiece(cornerBLayout);

						cornerAWindow.ShadeColor = barColor;
						cornerBWindow.ShadeColor = barColor;
						
						// Corner A sits just under A's thumb, and corner B overlaps its lower 5
						// units. A vertical line drops from corner B to B's thumb, and a
						// horizontal line joins the corners.
						cornerAWindow.Position = new Vector2(am - (cornerAWindow.Area.Width / 2), aArea.BottomRight.y);
						cornerBWindow.Position = new Vector2(bm - (cornerBWindow.Area.Width / 2), cornerAWindow.Area.BottomRight.y - 5);

						mThumbParentWin.AddChild(cornerBWindow);
						mThumbParentWin.AddChild(cornerAWindow);

						ConnectBoundsV(cornerBWindow.Area, simB.mWin.Area, (aArea.TopLeft.x > bArea.TopLeft.x), barColor);

						Rect cornerATop = cornerAWindow.Area;
						cornerATop.TopLeft = new Vector2(cornerATop.TopLeft.x, cornerATop.BottomRight.y);

						Rect cornerBBottom = cornerBWindow.Area;
						cornerBBottom.BottomRight = new Vector2(cornerBBottom.BottomRight.x, cornerBBottom.TopLeft.y);

						// Connect the corners
						return ConnectBoundsH(cornerATop, cornerBBottom, (aArea.TopLeft.x > bArea.TopLeft.x), barColor);
					}
					else
					{
						// Thumbs in one column get a plain vertical line.
						return ConnectBoundsV(aArea, bArea, barColor);
					}
				}
				else
				{
					if(aArea.TopLeft.x > bArea.TopLeft.x)
					{
						return ConnectSims(simB, simA, above, toHalf, fromHalf, barColor);
					}

					// Same-row pairs get two corners and a bar, above the thumbs when above is set
					// and below otherwise. Corners overlap the thumb edge by 1, and centred
					// anchors are pulled 4 inward.
					Window cornerLeftWindow = above ? LoadCornerPiece(CONNECTOR_IMAGE_CORNER_TOP_LEFT) : LoadCornerPiece(CONNECTOR_IMAGE_CORNER_BOTTOM_LEFT);
					Window cornerRightWindow = above ? LoadCornerPiece(CONNECTOR_IMAGE_CORNER_TOP_RIGHT) : LoadCornerPiece(CONNECTOR_IMAGE_CORNER_BOTTOM_RIGHT);

					cornerLeftWindow.ShadeColor = barColor;
					cornerRightWindow.ShadeColor = barColor;

					int y = (int)(above ? aArea.TopLeft.y - cornerLeftWindow.Area.Height + 1 : aArea.BottomRight.y - 1);
					int leftX = (int)(aArea.TopLeft.x + ((aArea.Width - cornerLeftWindow.Area.Width) / 2) + 4);
					int rightX = (int)(bArea.TopLeft.x + ((bArea.Width - cornerRightWindow.Area.Width) / 2) - 4);

					if(!fromHalf)
					{
						leftX = (int)(aArea.TopLeft.x + (aArea.Width * 2) / 3 - cornerLeftWindow.Area.Width / 2);
					}

					if(!toHalf)
					{
						rightX = (int)(bArea.TopLeft.x + (bArea.Width) / 3 - cornerRightWindow.Area.Width / 2);
					}

					cornerLeftWindow.Position = new Vector2(leftX, y);
					cornerRightWindow.Position = new Vector2(rightX, y);

					mThumbParentWin.AddChild(cornerLeftWindow);
					mThumbParentWin.AddChild(cornerRightWindow);

					return ConnectBoundsH(cornerLeftWindow.Area, cornerRightWindow.Area, above, barColor);
				}
			}

			return Rect.Empty;
		}

		/// <summary>
		/// Draws a vertical line centred on A, from A's bottom to B's top, after swapping so A is
		/// above. The piece is added only for a positive gap, otherwise Rect.Empty is returned.
		/// Example: A's bottom at 100 and B's top at 137 give height 37.
		/// </summary>
		private Rect ConnectBoundsV(Rect boundsA, Rect boundsB, Color barColor)
		{
			Rect ret = Rect.Empty;

			if(mThumbParentWin != null)
			{
				if(boundsA.BottomRight.y > boundsB.TopLeft.y)
				{
					// Swap the order so one is always at a higher position than the other
					return ConnectBoundsV(boundsB, boundsA, barColor);
				}
				else
				{
					Window connectorWindow = LoadStraightPiece(CONNECTOR_IMAGE_VERTICAL);
					connectorWindow.ShadeColor = barColor;

					int x = (int)(boundsA.TopLeft.x + (boundsA.Width - connectorWindow.Area.Width) / 2);
					int y = (int)boundsA.BottomRight.y;

					connectorWindow.Position = new Vector2(x, y);

					// Resize it so it's the correct height
					int height = (int)(boundsB.TopLeft.y - boundsA.BottomRight.y);
					if(height > 0)
					{
						Rect connectorArea = connectorWindow.Area;
						connectorArea.Height = height;
						connectorWindow.Area = connectorArea;

						mThumbParentWin.AddChild(connectorWindow);

						ret = connectorWindow.Area;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Like the centred overload, but the line hugs A's left edge when alignLeft is set and
		/// otherwise sits near its right edge; when a swap is needed it falls back to the centred
		/// overload.
		/// </summary>
		private Rect ConnectBoundsV(Rect boundsA, Rect boundsB, bool alignLeft, Color barColor)
		{
			Rect ret = Rect.Empty;

			if(mThumbParentWin != null)
			{
				if(boundsA.BottomRight.y > boundsB.TopLeft.y)
				{
					// Swap the order so one is always at a higher position than the other
					return ConnectBoundsV(boundsB, boundsA, barColor);
				}
				else
				{
					Window connectorWindow = LoadStraightPiece(CONNECTOR_IMAGE_VERTICAL);
					connectorWindow.ShadeColor = barColor;

					int x = (int)(alignLeft ? (boundsA.TopLeft.x + 1) : (boundsA.BottomRight.x - connectorWindow.Area.Height - 1));
					int y = (int)boundsA.BottomRight.y;

					connectorWindow.Position = new Vector2(x, y);

					// Resize it so it's the correct height
					int height = (int)(boundsB.TopLeft.y - boundsA.BottomRight.y);
					if(height > 0)
					{
						Rect connectorArea = connectorWindow.Area;
						connectorArea.Height = height;
						connectorWindow.Area = connectorArea;

						mThumbParentWin.AddChild(connectorWindow);

						ret = connectorWindow.Area;
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Draws a horizontal line from A's right edge to B's left edge after ordering the rects by
		/// left x. alignTop puts it 1 below A's top, otherwise just above A's bottom. A gap of zero
		/// or less adds nothing and returns Rect.Empty.
		/// </summary>
		private Rect ConnectBoundsH(Rect boundsA, Rect boundsB, bool alignTop, Color barColor)
		{
			Rect ret = Rect.Empty;

			if(mThumbParentWin != null)
			{
				if(boundsA.TopLeft.x > boundsB.TopLeft.x)
				{
					// Swap the order so one is always at a higher position than the other
					return ConnectBoundsH(boundsB, boundsA, alignTop, barColor);
				}
				else
				{
					Window connectorWindow = LoadStraightPiece(CONNECTOR_IMAGE_HORIZONTAL);
					connectorWindow.ShadeColor = barColor;

					int x = (int)boundsA.BottomRight.x;
					int y = (int)(alignTop ? boundsA.TopLeft.y + 1 : boundsA.BottomRight.y - connectorWindow.Area.Height - 1);

					connectorWindow.Position = new Vector2(x, y);

					// Resize it so it's the correct width
					int width = (int)(boundsB.TopLeft.x - boundsA.BottomRight.x);
					if(width > 0)
					{
						Rect connectorArea = connectorWindow.Area;
						connectorArea.Width = width;
						connectorWindow.Area = connectorArea;

						mThumbParentWin.AddChild(connectorWindow);

						ret = connectorWindow.Area;
					}
				}
			}

			return ret;
		}
	}
}
