/*
 * Drives the HUD's radial pie menu. It uses thirteen button windows from the layout (twelve ring
 * slots plus a return button in slot 12), an object-picker panel for items that need a list
 * choice, and an optional animated sim-head preview. The static Show loads the layout when there
 * is no instance and calls Begin, which pages oversized menus through ValidateMenuStructure,
 * places buttons with ComputeRadialLocations, DetermineButtonIndices and SetupButton, and pushes
 * the window modal; Hide calls End to undo that. Pointer direction over the hit mask picks the
 * highlighted slot, and MenuButtonMouseUp then opens a submenu, turns a More page, goes back,
 * opens the picker or raises MenuItemSelected. Open levels are tracked by two parallel stacks of
 * centres and return items, and button art is copied into static tables from a reference layout.
 */
using System;
using Sims3.UI;
using Sims3.SimIFace;
using System.Collections.Generic;
using Sims3.SimIFace.CAS;
using Sims3.SimIFace.Enums;

namespace Sims3.UI.Hud
{
	/// <summary>
	/// Works as a singleton: Init stores the instance in sInstance, and every static entry point
	/// (Show, Hide, ShowSimHead, IsVisible, Unload) acts on that one instance.
	/// </summary>
	public class PieMenu : Window
	{
		/// <summary>
		/// OnTriggerDown compares this against the incoming trigger code and hides the menu on a
		/// match while it is visible.
		/// </summary>
		private const uint kESCKeyTrigger = 114345170u;
		/// <summary>
		/// The ring holds at most twelve buttons; ValidateMenuStructure splits larger menus into
		/// pages so no level ever needs more slots than this.
		/// </summary>
		private const uint kMaxVisibleItems = 12u;
		/// <summary>
		/// Matches the size of mPositionStack and mReturnButtonStack, which bound how many menu
		/// levels can be open at once.
		/// </summary>
		private const uint kMaxSubmenuDepth = 10u;
		/// <summary>
		/// Base ring radius used by ComputeRadialLocations before any widening for a long return
		/// button.
		/// </summary>
		private const float kPieRadius = 80f;
		/// <summary>
		/// Half the side of the square around the ring centre in which GetButtonIndex reports no
		/// selection.
		/// </summary>
		private const float kPieMenuDeadArea = 30f;
		/// <summary>
		/// SetupButton never makes a button narrower than this, however short its caption.
		/// </summary>
		private const float kButtonMinWidth = 55f;
		/// <summary>
		/// A return button wider than this pushes the ring outward by half of the excess, so ring
		/// buttons do not overlap it.
		/// </summary>
		private const float kReturnButtonMaxWidth = 160f;
		/// <summary>
		/// Added to every computed button width in SetupButton.
		/// </summary>
		private const float kTextOffset = 2f;
		/// <summary>
		/// Together with kButtonGutter this matches the 4 px that SetupButton removes with the icon
		/// width when a button's icon is hidden.
		/// </summary>
		private const float kIconOffset = 4f;
		private const float kButtonGutter = 4f;
		/// <summary>
		/// When true, ComputeRadialLocations steps a fixed 30 degrees per item instead of spreading
		/// items over the full circle, so location i lands exactly on slot i. Hide resets it to
		/// false.
		/// </summary>
		public static bool sIncrementalButtonIndexing;
		/// <summary>
		/// These defaults are replaced by the colours read from the reference layout in LoadImages.
		/// </summary>
		private Color mTextRegularColor = new Color(4289911295u);
		private Color mTextHighlightedColor = new Color(4294967295u);
		private Color mTextDisabledColor = new Color(4287664272u);
		private Color mTextOpportunityRegularColor = new Color(4289911295u);
		private Color mTextOpportunityHighlightedColor = new Color(4294967295u);
		private Color mTextOpportunityDisabledColor = new Color(4287664272u);
		/// <summary>
		/// Indices 0 to 11 are ring slots and index 12 is the return button; Init fills them from
		/// consecutive control IDs starting at MenuButton0.
		/// </summary>
		private Window[] mItemButtons = new Window[13u];
		private Window[] mItemIcons = new Window[13u];
		private Text[] mItemText = new Text[13u];
		/// <summary>
		/// The top-left of each button as authored in the layout, captured in Init before
		/// SetupButton starts changing button areas, and used as the base offset of each placement.
		/// </summary>
		private Vector2[] mButtonOffsets = new Vector2[13u];
		/// <summary>
		/// Twelve evenly spaced ring positions starting at the top and computed once in Init. Both
		/// DetermineButtonIndices and GetButtonIndex compare against these to map a position or a
		/// pointer direction to a slot.
		/// </summary>
		private Vector2[] mButtonIdealLocations = new Vector2[12u];
		/// <summary>
		/// For each location index of the current menu, the ring slot (0 to 11) chosen for it by
		/// DetermineButtonIndices.
		/// </summary>
		private uint[] mButtonIndices = new uint[12u];
		/// <summary>
		/// Angle of each computed location, kept in the range 0 to 2π.
		/// </summary>
		private float[] mAngles = new float[12u];
		/// <summary>
		/// Authored width of each button, the base that SetupButton grows or shrinks by the caption
		/// width.
		/// </summary>
		private float[] mButtonWidths = new float[13u];
		/// <summary>
		/// Centre of each open menu level after it has been shifted to stay inside the main window.
		/// SetupPieMenuButtons pushes onto it, and the return and More paths pop from it. A pointer
		/// of -1 means the stack is empty.
		/// </summary>
		private Vector2[] mPositionStack = new Vector2[10u];
		private int mPositionStackPtr = -1;
		/// <summary>
		/// Item shown on the return button at each submenu level; kept in step with mPositionStack
		/// so a return can restore the previous level's return button.
		/// </summary>
		private MenuItem[] mReturnButtonStack = new MenuItem[10u];
		private int mReturnButtonStackPtr = -1;
		private Color[] mTextColors = new Color[4u];
		/// <summary>
		/// Slot that currently has the highlight, or -1 when none does; all mouse-up and mouse-down
		/// handlers act on this slot rather than on the window that raised the event.
		/// </summary>
		private int mCurrentButtonSelected = -1;
		private MenuTree mTree;
		/// <summary>
		/// The menu whose children are on screen. It can be a generated More page rather than an
		/// item from the caller's tree.
		/// </summary>
		private MenuItem mCurrent;
		private Window mContainer;
		private Window mPieMenuHitMask;
		/// <summary>
		/// Child count of the menu last laid out; SetupPieMenuButtons uses it to walk location
		/// indices backwards.
		/// </summary>
		private uint mButtonCount;
		/// <summary>
		/// Caption width and icon width of slot 0 as authored. SetupButton measures every slot's
		/// width change against these values.
		/// </summary>
		private float mTextWidth;
		private float mIconWidth;
		/// <summary>
		/// Three images per icon kind in normal, highlighted and active order: 0 to 2 come from
		/// reference child 64, 3 to 5 from 65, 6 to 8 from 66 and 9 to 11 from 83.
		/// </summary>
		private static UIImage[] sIconImages;
		/// <summary>
		/// Rows 0 to 11 are ring slots, row 12 is slot 0's split piece and row 13 is slot 6's.
		/// Columns 0 to 3 hold the plain style, 4 to 7 the split style and 8 to 11 the opportunity
		/// style, each in normal, disabled, highlighted and active order.
		/// </summary>
		private static UIImage[,] sPieMenuBGImages;
		/// <summary>
		/// Hit masks indexed by slot and by style: 0 is plain, 1 is split and 2 is opportunity,
		/// matching the column groups of sPieMenuBGImages.
		/// </summary>
		private static UIHitMask[,] sPieMenuHitMasks;
		/// <summary>
		/// Looked up on the parent window in Init; it hosts the sim-head preview centred on the
		/// root menu.
		/// </summary>
		private BabyMakerSceneWindow mHeadSceneWindow;
		private ObjectGuid mHeadObjectGuid;
		/// <summary>
		/// Simulator task that animates the head. ResetSimHead destroys it.
		/// </summary>
		private ObjectGuid mHeadUpdateTaskGuid;
		private bool mbHeadSceneInitialized;
		/// <summary>
		/// Flag taken by WaitForExclusivity and cleared by ReleaseExclusivity around the one-time
		/// head scene setup.
		/// </summary>
		private bool mbModifyingHeadVariables;
		private ObjectPicker mObjectPicker;
		private Window mObjectPickerBackgroundWin;
		/// <summary>
		/// Original areas of the picker's background and outline. OnPickerPopulationFinished
		/// restores them before each resize so height changes from earlier pickers do not add up.
		/// </summary>
		private Rect mOriginalBackgroundWinArea;
		private Window mObjectPickerOutlineWin;
		private Rect mOriginalPickerOutlineArea;
		private Window mObjectPickerPanel;
		private Window mObjectPickerPanelInset;
		private Rect mDefaultObjectPickerPanelInsetArea;
		private Text mObjectPickerText;
		private Button mPickerButton;
		private Rect mDefaultObjectPickerArea;
		/// <summary>
		/// Panel size minus picker size, measured once in Init, so the panel can be sized as the
		/// picker's current size plus these margins.
		/// </summary>
		private Vector2 mObjectPickerOffset;
		private Button mObjectPickerBackButton;
		private Window mPieMenuContainer;
		/// <summary>
		/// Handle from AddTriggerHook in Begin; End removes the hook with it.
		/// </summary>
		protected uint mTriggerHandle;
		/// <summary>
		/// Menu item whose list is in the picker, together with the button it came from. The button
		/// is used to find a hotspot to anchor the panel to.
		/// </summary>
		private MenuItem mPickingItem;
		private WindowBase mPickingSender;
		/// <summary>
		/// Authored size of the hit mask, reused as a margin added on every side of the buttons'
		/// bounding box.
		/// </summary>
		private Vector2 mPieMenuHitMaskPadding;
		/// <summary>
		/// Captured in Init so the picker button's tooltip can be restored after a test delegate
		/// replaced it with a greyed-out reason.
		/// </summary>
		private string mPickerButtonDefaultTooltipText;
		/// <summary>
		/// Layout created by Load and shut down by Unload.
		/// </summary>
		private static Layout sLayout;
		private static PieMenu sInstance;
		/// <summary>
		/// Control IDs of the layout; the code uses literal numbers equal to these values.
		/// MenuButtonReturn equals MenuButton0 plus 12, which makes the return button the
		/// thirteenth consecutive button. The Reference entries are children of the reference
		/// layout read by LoadImages.
		/// </summary>
		private enum ControlIDs : uint
		{
			Container = 2396050944u,
			MenuButton0 = 2396050960u,
			MenuButtonReturn = 2396050972u,
			ObjectPickerPanel = 2396051216u,
			ObjectPicker = 2396051217u,
			ObjectPickerButton = 2396051218u,
			ObjectPickerText = 2396051219u,
			ObjectPickerBackButton = 2396051220u,
			ObjectPickerBackText = 2396051221u,
			PieContainer = 2396051222u,
			RightHotspot = 2396051223u,
			LeftHotspot = 2396051224u,
			CenterHotspot = 2396051225u,
			PieMenuHitMask = 2396051226u,
			ObjectPickerBackground = 2396051227u,
			ObjectPickerOutline = 2396051228u,
			ObjectPickerBaseBackgroundWinID = 2396051229u,
			SplitPieceID = 3u,
			ReferenceNormButton0 = 2u,
			ReferenceCutButton0 = 17u,
			ReferenceNormBallColor = 33u,
			RefrenceMoodBallColor,
			RefrenceTextRegular = 48u,
			RefrenceTextHighlighted,
			RefrenceTextDisabled,
			RefrenceOppIcons = 64u,
			RefrencePostureIcons,
			RefrenceTargetIcons,
			ReferenceOpportunityButton0,
			ReferenceTextOpportunityRegular = 79u,
			ReferenceTextOpportunityHighlighted,
			ReferenceTextOpportunityDisabled,
			ReferenceGrooveId,
			ReferenceOnlineIcons
		}
		/// <summary>
		/// Wraps an existing native window handle; all setup happens in Init.
		/// </summary>
		public PieMenu(uint winHandle)
			: base(winHandle)
		{
		}
		/// <summary>
		/// Order matters in Init. sInstance is set first, and the hit-mask padding, button offsets,
		/// widths and picker areas are all captured from the authored layout before any later code
		/// resizes those windows.
		/// </summary>
		public override void Init()
		{
			PieMenu.sInstance = this;
			base.Init();
			this.mContainer = (base.GetChildByID(2396050944u, true) as Window);
			this.mContainer.Visible = false;
			this.mPieMenuHitMask = (base.GetChildByID(2396051226u, true) as Window);
			this.mPieMenuHitMask.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnHitMaskFocusAcquired);
			this.mPieMenuHitMask.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnHitMaskFocusLost);
			this.mPieMenuHitMask.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnHitMaskMouseDown);
			this.mPieMenuHitMask.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnHitMaskMouseUp);
			this.mPieMenuHitMaskPadding = new Vector2(this.mPieMenuHitMask.Area.Width, this.mPieMenuHitMask.Area.Height);
			this.mPieMenuContainer = (base.GetChildByID(2396051222u, true) as Window);
			// Covers all thirteen buttons, return button included, because their IDs run
			// consecutively from MenuButton0.
			for (uint buttonIndex = 0u; buttonIndex <= 12u; buttonIndex++)
			{
				this.mItemButtons[(int)((UIntPtr)buttonIndex)] = (base.GetChildByID(2396050960u + buttonIndex, true) as Window);
				this.mItemButtons[(int)((UIntPtr)buttonIndex)].FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnMenuButtonFocusAcquired);
				this.mItemButtons[(int)((UIntPtr)buttonIndex)].FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnMenuButtonFocusLost);
				this.mItemButtons[(int)((UIntPtr)buttonIndex)].MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnMenuButtonMouseDown);
				this.mItemButtons[(int)((UIntPtr)buttonIndex)].MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnMenuButtonMouseUp);
				this.mButtonOffsets[(int)((UIntPtr)buttonIndex)] = this.mItemButtons[(int)((UIntPtr)buttonIndex)].Area.TopLeft;
				this.mButtonWidths[(int)((UIntPtr)buttonIndex)] = this.mItemButtons[(int)((UIntPtr)buttonIndex)].Area.Width;
				// Inside each button, child 1 is the caption, 2 the icon, 3 the split piece and 4
				// the ellipsis button that opens a split item's submenu.
				this.mItemText[(int)((UIntPtr)buttonIndex)] = (this.mItemButtons[(int)((UIntPtr)buttonIndex)].GetChildByID(1u, false) as Text);
				this.mItemIcons[(int)((UIntPtr)buttonIndex)] = (this.mItemButtons[(int)((UIntPtr)buttonIndex)].GetChildByID(2u, false) as Window);
				Button button = this.mItemButtons[(int)((UIntPtr)buttonIndex)].GetChildByID(4u, false) as Button;
				if (button != null)
				{
					button.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnEllipsisButtonClick);
				}
			}
			// Only slots 0 and 6 are given split-piece handlers here. Each piece raises its own
			// events, so they are forwarded to the owning button's handlers.
			Window splitPiece0 = this.mItemButtons[0].GetChildByID(3u, false) as Window;
			splitPiece0.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnPieMenuSplitPieceFocusAcquired);
			splitPiece0.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnPieMenuSplitPieceFocusLost);
			splitPiece0.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnPieMenuSplitPieceMouseDown);
			splitPiece0.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnPieMenuSplitPieceMouseUp);
			Window splitPiece6 = this.mItemButtons[6].GetChildByID(3u, false) as Window;
			splitPiece6.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnPieMenuSplitPieceFocusAcquired);
			splitPiece6.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnPieMenuSplitPieceFocusLost);
			splitPiece6.MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnPieMenuSplitPieceMouseDown);
			splitPiece6.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnPieMenuSplitPieceMouseUp);
			// Slot 0's caption and icon widths serve as the reference for sizing every slot.
			this.mTextWidth = this.mItemText[0].Area.Width;
			this.mIconWidth = this.mItemIcons[0].Area.Width;
			this.mObjectPicker = (base.GetChildByID(2396051217u, true) as ObjectPicker);
			this.mObjectPicker.SizeToggle = false;
			this.mObjectPicker.CaptionVisible = false;
			this.mObjectPicker.SelectionChanged += new ObjectPicker.ObjectPickerSelectionChanged(this.OnPickerSelected);
			this.mObjectPicker.ObjectTable.TableChanged += new TableContainer.TableChangedEventHandler(this.OnPickerTableChanged);
			this.mObjectPicker.TablePopulationComplete += new VoidEventHandler(this.OnPickerPopulationFinished);
			this.mPickerButton = (base.GetChildByID(2396051218u, true) as Button);
			this.mPickerButton.Click += new UIEventHandler<UIButtonClickEventArgs>(this.OnPickerButton);
			this.mPickerButtonDefaultTooltipText = this.mPickerButton.TooltipText;
			this.mObjectPickerText = (base.GetChildByID(2396051219u, true) as Text);
			this.mObjectPickerPanel = (base.GetChildByID(2396051216u, true) as Window);
			// Example: a 300x200 panel around a 280x150 picker gives margins of (20, 50).
			this.mObjectPickerOffset = new Vector2(this.mObjectPickerPanel.Area.Width - this.mObjectPicker.Area.Width, this.mObjectPickerPanel.Area.Height - this.mObjectPicker.Area.Height);
			this.mDefaultObjectPickerArea = this.mObjectPicker.Area;
			this.mObjectPickerBackButton = (base.GetChildByID(2396051220u, true) as Button);
			this.mObjectPickerBackButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(this.OnBackButtonFocusAcquired);
			this.mObjectPickerBackButton.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(this.OnBackButtonFocusLost);
			this.mObjectPickerBackButton.MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnBackButtonMouseUp);
			// Fits the back button to its caption. With a 100 px button around an 80 px caption
			// the margin is 20; if the caption autosizes to 60, the button becomes 80.
			Text text = base.GetChildByID(2396051221u, true) as Text;
			float textMargin = this.mObjectPickerBackButton.Area.Width - text.Area.Width;
			text.AutoSize(false);
			Rect area = this.mObjectPickerBackButton.Area;
			area.Width = text.Area.Width + textMargin;
			this.mObjectPickerBackButton.Area = area;
			this.mObjectPickerPanelInset = (base.GetChildByID(2396051229u, true) as Window);
			this.mDefaultObjectPickerPanelInsetArea = this.mObjectPickerPanelInset.Area;
			this.mObjectPickerOutlineWin = (base.GetChildByID(2396051228u, true) as Window);
			this.mOriginalPickerOutlineArea = this.mObjectPickerOutlineWin.Area;
			this.mObjectPickerBackgroundWin = (base.GetChildByID(2396051227u, true) as Window);
			this.mOriginalBackgroundWinArea = this.mObjectPickerBackgroundWin.Area;
			// The head scene window lives on the parent window, not inside this layout, so it is
			// found through Parent.
			WindowBase gen = base.Parent.GetChildByID(106666616u, true);
			if (gen != null)
			{
				this.mHeadSceneWindow = (gen as BabyMakerSceneWindow);
			}
			// Ideal positions for all twelve slots. Only their directions matter to later code,
			// because DetermineButtonIndices and GetButtonIndex both compare by angle.
			this.ComputeRadialLocations(ref this.mButtonIdealLocations, 12u);
			this.LoadImages();
			// Any game state change hides an open menu; Dispose removes this subscription.
			Responder.Instance.GameStateChanging += new GameStateChangingDelegate(this.OnGameStateChanged);
		}
		/// <summary>
		/// Also clears sInstance, so a later Show goes through Load again.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			Responder.Instance.GameStateChanging -= new GameStateChangingDelegate(this.OnGameStateChanged);
			PieMenu.sInstance = null;
		}
		/// <summary>
		/// Must be paired with End through Hide. It hooks the trigger used for Escape, pages the
		/// root if needed, lays out the root with no return button, clears any stale highlight and
		/// makes the window modal.
		/// </summary>
		private void Begin(MenuTree tree, Vector2 location)
		{
			this.mTriggerHandle = this.mContainer.AddTriggerHook("piemenu", TriggerActivationMode.kPermanent, 1);
			this.mContainer.TriggerDown += new UIEventHandler<UITriggerEventArgs>(this.OnTriggerDown);
			this.mTree = tree;
			this.mCurrent = this.ValidateMenuStructure(tree.mRoot);
			this.SetupPieMenuButtons(this.mCurrent, location, false);
			this.mCurrentButtonSelected = -1;
			this.mContainer.Visible = true;
			Audio.StartSound("ui_piemenu_primary");
			UIManager.PushModal(this);
		}
		/// <summary>
		/// Resets both stack pointers to -1 so the next Begin pushes the root centre at index 0,
		/// and removes any sim head.
		/// </summary>
		private void End()
		{
			this.mContainer.RemoveTriggerHook(this.mTriggerHandle);
			this.mContainer.TriggerDown -= new UIEventHandler<UITriggerEventArgs>(this.OnTriggerDown);
			this.mTree = null;
			this.mCurrent = null;
			this.mContainer.Visible = false;
			this.mPositionStackPtr = -1;
			this.mReturnButtonStackPtr = -1;
			this.mCurrentButtonSelected = -1;
			this.ResetSimHead();
			UIManager.PopModal(this);
		}
		/// <summary>
		/// Cooperative wait: yields with Simulator.Sleep(0) while another caller holds the flag,
		/// then takes it. ReleaseExclusivity must follow.
		/// </summary>
		private void WaitForExclusivity()
		{
			while (this.mbModifyingHeadVariables)
			{
				Simulator.Sleep(0u);
			}
			this.mbModifyingHeadVariables = true;
		}
		private void ReleaseExclusivity()
		{
			this.mbModifyingHeadVariables = false;
		}
		/// <summary>
		/// Shows the given object's head in a 256x256 scene window centred on the root menu. The
		/// scene is initialised once per instance under the exclusivity flag, and any previous head
		/// is removed before the new one is added.
		/// </summary>
		private void CreateSimHead(ObjectGuid objId)
		{
			// Does nothing while the menu is hidden.
			if (this.mPositionStack.Length == 0 || !this.mContainer.Visible)
			{
				return;
			}
			// Index 0 of the position stack is the root menu's centre, so the head stays there
			// while submenus open at other centres.
			Vector2 vector = this.mPositionStack[0];
			BabyMakerSceneWindow.SetupSimHeadAnimation(objId);
			this.WaitForExclusivity();
			if (!this.mbHeadSceneInitialized)
			{
				this.mHeadSceneWindow.InitScene();
				Vector2 position = new Vector2(0f, 0f);
				this.mHeadSceneWindow.SetupSimHeadScene(position);
				this.mbHeadSceneInitialized = true;
			}
			this.ReleaseExclusivity();
			this.ResetSimHead();
			// Checked again after the wait, because the sleep lets the menu be hidden or unloaded
			// in the meantime.
			if (objId.IsValid && this.mHeadSceneWindow != null && PieMenu.sInstance != null && this.mContainer.Visible)
			{
				this.mHeadObjectGuid = objId;
				this.mHeadSceneWindow.Visible = true;
				float halfSize = 128f;
				// halfSize 128 gives a 256 px square: a centre of (400, 300) yields the area (272,
				// 172) to (528, 428).
				Vector2 topLeft = new Vector2(vector.x - halfSize, vector.y - halfSize);
				Vector2 bottomRight = new Vector2(vector.x + halfSize, vector.y + halfSize);
				this.mHeadSceneWindow.Area = new Rect(topLeft, bottomRight);
				this.mHeadSceneWindow.AddObject(this.mHeadObjectGuid);
				SimHeadUpdater task = new SimHeadUpdater(this.mHeadSceneWindow, vector);
				this.mHeadUpdateTaskGuid = Simulator.AddObject(task);
			}
		}
		/// <summary>
		/// Hides the scene window, removes and destroys the head object and destroys the updater
		/// task. Each step is skipped when its guid is not valid.
		/// </summary>
		private void ResetSimHead()
		{
			if (this.mHeadSceneWindow != null)
			{
				this.mHeadSceneWindow.Visible = false;
				if (this.mHeadObjectGuid.IsValid)
				{
					this.mHeadSceneWindow.RemoveObject(this.mHeadObjectGuid);
				}
			}
			if (this.mHeadObjectGuid.IsValid)
			{
				Simulator.DestroyObject(this.mHeadObjectGuid);
				// Zeroing the guid makes later IsValid checks fail, so a second reset does not
				// destroy the object again.
				this.mHeadObjectGuid.Value = 0uL;
			}
			if (this.mHeadUpdateTaskGuid.IsValid)
			{
				Simulator.DestroyObject(this.mHeadUpdateTaskGuid);
			}
		}
		/// <summary>
		/// Copies images, hit masks and text colours out of the reference layout into static tables
		/// and fields, then shuts that layout down. The static arrays are allocated only once, but
		/// their contents are read again on every Init.
		/// </summary>
		private void LoadImages()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("HUDPieMenuReference", 0u);
			Layout layout = UIManager.LoadLayout(key);
			if (layout != null)
			{
				using (Window window = layout.GetWindowByExportID(1) as Window)
				{
					if (window != null)
					{
						if (PieMenu.sIconImages == null)
						{
							PieMenu.sIconImages = new UIImage[12];
						}
						if (PieMenu.sPieMenuBGImages == null)
						{
							PieMenu.sPieMenuBGImages = new UIImage[14, 12];
						}
						if (PieMenu.sPieMenuHitMasks == null)
						{
							PieMenu.sPieMenuHitMasks = new UIHitMask[12, 3];
						}
						// Each icon kind comes from one reference child whose normal, highlighted
						// and active images become three consecutive entries.
						Window iconWindow = window.GetChildByID(64u, true) as Window;
						StdDrawable stdDrawable = iconWindow.Drawable as StdDrawable;
						if (stdDrawable != null)
						{
							PieMenu.sIconImages[0] = stdDrawable[DrawableBase.ControlStates.kNormal];
							PieMenu.sIconImages[1] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
							PieMenu.sIconImages[2] = stdDrawable[DrawableBase.ControlStates.kActive];
						}
						iconWindow = (window.GetChildByID(65u, true) as Window);
						stdDrawable = (iconWindow.Drawable as StdDrawable);
						if (stdDrawable != null)
						{
							PieMenu.sIconImages[3] = stdDrawable[DrawableBase.ControlStates.kNormal];
							PieMenu.sIconImages[4] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
							PieMenu.sIconImages[5] = stdDrawable[DrawableBase.ControlStates.kActive];
						}
						iconWindow = (window.GetChildByID(66u, true) as Window);
						stdDrawable = (iconWindow.Drawable as StdDrawable);
						if (stdDrawable != null)
						{
							PieMenu.sIconImages[6] = stdDrawable[DrawableBase.ControlStates.kNormal];
							PieMenu.sIconImages[7] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
							PieMenu.sIconImages[8] = stdDrawable[DrawableBase.ControlStates.kActive];
						}
						iconWindow = (window.GetChildByID(83u, true) as Window);
						stdDrawable = (iconWindow.Drawable as StdDrawable);
						if (stdDrawable != null)
						{
							PieMenu.sIconImages[9] = stdDrawable[DrawableBase.ControlStates.kNormal];
							PieMenu.sIconImages[10] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
							PieMenu.sIconImages[11] = stdDrawable[DrawableBase.ControlStates.kActive];
						}
						// Slot 0 is loaded here, outside the loop, because its split-piece child
						// 82 fills row 12. The plain, split and opportunity styles come from
						// children 2, 17 and 67.
						Window imageWindow = window.GetChildByID(2u, true) as Window;
						stdDrawable = (imageWindow.Drawable as StdDrawable);
						PieMenu.sPieMenuBGImages[0, 0] = stdDrawable[DrawableBase.ControlStates.kNormal];
						PieMenu.sPieMenuBGImages[0, 1] = stdDrawable[DrawableBase.ControlStates.kDisabled];
						PieMenu.sPieMenuBGImages[0, 2] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
						PieMenu.sPieMenuBGImages[0, 3] = stdDrawable[DrawableBase.ControlStates.kActive];
						PieMenu.sPieMenuHitMasks[0, 0] = stdDrawable.HitMask;
						imageWindow = (imageWindow.GetChildByID(82u, true) as Window);
						stdDrawable = (imageWindow.Drawable as StdDrawable);
						PieMenu.sPieMenuBGImages[12, 0] = stdDrawable[DrawableBase.ControlStates.kNormal];
						PieMenu.sPieMenuBGImages[12, 1] = stdDrawable[DrawableBase.ControlStates.kDisabled];
						PieMenu.sPieMenuBGImages[12, 2] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
						PieMenu.sPieMenuBGImages[12, 3] = stdDrawable[DrawableBase.ControlStates.kActive];
						imageWindow = (window.GetChildByID(17u, true) as Window);
						stdDrawable = (imageWindow.Drawable as StdDrawable);
						PieMenu.sPieMenuBGImages[0, 4] = stdDrawable[DrawableBase.ControlStates.kNormal];
						PieMenu.sPieMenuBGImages[0, 5] = stdDrawable[DrawableBase.ControlStates.kDisabled];
						PieMenu.sPieMenuBGImages[0, 6] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
						PieMenu.sPieMenuBGImages[0, 7] = stdDrawable[DrawableBase.ControlStates.kActive];
						PieMenu.sPieMenuHitMasks[0, 1] = stdDrawable.HitMask;
						imageWindow = (imageWindow.GetChildByID(82u, true) as Window);
						stdDrawable = (imageWindow.Drawable as StdDrawable);
						PieMenu.sPieMenuBGImages[12, 4] = stdDrawable[DrawableBase.ControlStates.kNormal];
						PieMenu.sPieMenuBGImages[12, 5] = stdDrawable[DrawableBase.ControlStates.kDisabled];
						PieMenu.sPieMenuBGImages[12, 6] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
						PieMenu.sPieMenuBGImages[12, 7] = stdDrawable[DrawableBase.ControlStates.kActive];
						imageWindow = (window.GetChildByID(67u, true) as Window);
						stdDrawable = (imageWindow.Drawable as StdDrawable);
						PieMenu.sPieMenuBGImages[0, 8] = stdDrawable[DrawableBase.ControlStates.kNormal];
						PieMenu.sPieMenuBGImages[0, 9] = stdDrawable[DrawableBase.ControlStates.kDisabled];
						PieMenu.sPieMenuBGImages[0, 10] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
						PieMenu.sPieMenuBGImages[0, 11] = stdDrawable[DrawableBase.ControlStates.kActive];
						PieMenu.sPieMenuHitMasks[0, 2] = stdDrawable.HitMask;
						imageWindow = (imageWindow.GetChildByID(82u, true) as Window);
						stdDrawable = (imageWindow.Drawable as StdDrawable);
						PieMenu.sPieMenuBGImages[12, 8] = stdDrawable[DrawableBase.ControlStates.kNormal];
						PieMenu.sPieMenuBGImages[12, 9] = stdDrawable[DrawableBase.ControlStates.kDisabled];
						PieMenu.sPieMenuBGImages[12, 10] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
						PieMenu.sPieMenuBGImages[12, 11] = stdDrawable[DrawableBase.ControlStates.kActive];
						// Slots 1 to 11 use children 2, 17 and 67 plus the slot number; slot 6,
						// for example, reads 8, 23 and 73, and also fills row 13 from each one's
						// split-piece child 82.
						for (uint slot = 1u; slot < 12u; slot++)
						{
							imageWindow = (window.GetChildByID(2u + slot, true) as Window);
							stdDrawable = (imageWindow.Drawable as StdDrawable);
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 0] = stdDrawable[DrawableBase.ControlStates.kNormal];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 1] = stdDrawable[DrawableBase.ControlStates.kDisabled];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 2] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 3] = stdDrawable[DrawableBase.ControlStates.kActive];
							PieMenu.sPieMenuHitMasks[(int)((UIntPtr)slot), 0] = stdDrawable.HitMask;
							if (slot == 6u)
							{
								imageWindow = (imageWindow.GetChildByID(82u, false) as Window);
								stdDrawable = (imageWindow.Drawable as StdDrawable);
								PieMenu.sPieMenuBGImages[13, 0] = stdDrawable[DrawableBase.ControlStates.kNormal];
								PieMenu.sPieMenuBGImages[13, 1] = stdDrawable[DrawableBase.ControlStates.kDisabled];
								PieMenu.sPieMenuBGImages[13, 2] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
								PieMenu.sPieMenuBGImages[13, 3] = stdDrawable[DrawableBase.ControlStates.kActive];
							}
							imageWindow = (window.GetChildByID(17u + slot, true) as Window);
							stdDrawable = (imageWindow.Drawable as StdDrawable);
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 4] = stdDrawable[DrawableBase.ControlStates.kNormal];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 5] = stdDrawable[DrawableBase.ControlStates.kDisabled];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 6] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 7] = stdDrawable[DrawableBase.ControlStates.kActive];
							PieMenu.sPieMenuHitMasks[(int)((UIntPtr)slot), 1] = stdDrawable.HitMask;
							if (slot == 6u)
							{
								imageWindow = (imageWindow.GetChildByID(82u, false) as Window);
								stdDrawable = (imageWindow.Drawable as StdDrawable);
								PieMenu.sPieMenuBGImages[13, 4] = stdDrawable[DrawableBase.ControlStates.kNormal];
								PieMenu.sPieMenuBGImages[13, 5] = stdDrawable[DrawableBase.ControlStates.kDisabled];
								PieMenu.sPieMenuBGImages[13, 6] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
								PieMenu.sPieMenuBGImages[13, 7] = stdDrawable[DrawableBase.ControlStates.kActive];
							}
							imageWindow = (window.GetChildByID(67u + slot, true) as Window);
							stdDrawable = (imageWindow.Drawable as StdDrawable);
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 8] = stdDrawable[DrawableBase.ControlStates.kNormal];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 9] = stdDrawable[DrawableBase.ControlStates.kDisabled];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 10] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
							PieMenu.sPieMenuBGImages[(int)((UIntPtr)slot), 11] = stdDrawable[DrawableBase.ControlStates.kActive];
							PieMenu.sPieMenuHitMasks[(int)((UIntPtr)slot), 2] = stdDrawable.HitMask;
							if (slot == 6u)
							{
								imageWindow = (imageWindow.GetChildByID(82u, true) as Window);
								stdDrawable = (imageWindow.Drawable as StdDrawable);
								PieMenu.sPieMenuBGImages[13, 8] = stdDrawable[DrawableBase.ControlStates.kNormal];
								PieMenu.sPieMenuBGImages[13, 9] = stdDrawable[DrawableBase.ControlStates.kDisabled];
								PieMenu.sPieMenuBGImages[13, 10] = stdDrawable[DrawableBase.ControlStates.kHighlighted];
								PieMenu.sPieMenuBGImages[13, 11] = stdDrawable[DrawableBase.ControlStates.kActive];
							}
						}
						// Caption colours for regular, highlighted and disabled states, first for
						// normal items and then for opportunity items.
						Text text = window.GetChildByID(48u, true) as Text;
						this.mTextRegularColor = text.TextColor;
						text = (window.GetChildByID(49u, true) as Text);
						this.mTextHighlightedColor = text.TextColor;
						text = (window.GetChildByID(50u, true) as Text);
						this.mTextDisabledColor = text.TextColor;
						text = (window.GetChildByID(79u, true) as Text);
						this.mTextOpportunityRegularColor = text.TextColor;
						text = (window.GetChildByID(80u, true) as Text);
						this.mTextOpportunityHighlightedColor = text.TextColor;
						text = (window.GetChildByID(81u, true) as Text);
						this.mTextOpportunityDisabledColor = text.TextColor;
					}
				}
				// Only the copied images and colours are kept; the reference layout itself is
				// released.
				layout.Shutdown();
				layout.Dispose();
				layout = null;
			}
		}
		/// <summary>
		/// Forwards to the button that owns the split piece, so clicking the piece works like
		/// clicking the button.
		/// </summary>
		private void OnPieMenuSplitPieceMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (sender.ID == 3u)
			{
				this.OnMenuButtonMouseUp(sender.Parent, eventArgs);
			}
		}
		private void OnPieMenuSplitPieceMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (sender.ID == 3u)
			{
				this.OnMenuButtonMouseDown(sender.Parent, eventArgs);
			}
		}
		/// <summary>
		/// Reacts only when the piece itself lost focus, not one of its children. The head
		/// preview's focus state follows either way.
		/// </summary>
		private void OnPieMenuSplitPieceFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.FocusChangeWindow == sender)
			{
				if (sender.ID == 3u)
				{
					this.OnMenuButtonFocusLost(sender.Parent, eventArgs);
				}
				SimHeadUpdater.SetInFocus(false);
			}
		}
		private void OnPieMenuSplitPieceFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.FocusChangeWindow == sender)
			{
				if (sender.ID == 3u)
				{
					this.OnMenuButtonFocusAcquired(sender.Parent, eventArgs);
				}
				SimHeadUpdater.SetInFocus(true);
			}
		}
		/// <summary>
		/// A split item's own button selects the item, while its ellipsis opens its children. The
		/// new ring is centred on the ellipsis, converted into the coordinate space of the button's
		/// parent, with the item on the return button.
		/// </summary>
		private void OnEllipsisButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			MenuItem menuItem = sender.Parent.Tag as MenuItem;
			if (menuItem != null && menuItem.mStyle == MenuItem.Style.Split && menuItem.ChildCount > 0)
			{
				this.mCurrent = this.ValidateMenuStructure(menuItem);
				Vector2 vector = sender.Parent.Parent.ScreenToWindow(sender.Parent.WindowToScreen(sender.Area.Center()));
				// The return button is set up before the ring because ComputeRadialLocations reads
				// its visibility and width to choose the radius.
				this.SetupReturnButton(menuItem, vector);
				this.SetupPieMenuButtons(this.mCurrent, vector, true);
			}
		}
		/// <summary>
		/// The slot is the button ID minus MenuButton0, so ID 2396050965 gives slot 5. The previous
		/// slot loses its highlight first, and an ID outside 0 to 12 leaves nothing selected.
		/// </summary>
		private void OnMenuButtonFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			int slot = (int)(sender.ID - 2396050960u);
			if (slot != this.mCurrentButtonSelected)
			{
				if (this.mCurrentButtonSelected >= 0)
				{
					this.MenuButtonFocusChange(this.mItemButtons[this.mCurrentButtonSelected], false);
					this.mCurrentButtonSelected = -1;
				}
				this.mCurrentButtonSelected = slot;
				if (this.mCurrentButtonSelected >= 0 && this.mCurrentButtonSelected <= 12)
				{
					this.MenuButtonFocusChange(sender, true);
					return;
				}
				this.mCurrentButtonSelected = -1;
			}
		}
		private void OnMenuButtonFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			this.mCurrentButtonSelected = -1;
			this.MenuButtonFocusChange(sender, false);
		}
		/// <summary>
		/// Acts on the highlighted slot, which mouse direction sets and which need not be the
		/// window under the pointer.
		/// </summary>
		private void OnMenuButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && this.mCurrentButtonSelected >= 0)
			{
				this.MenuButtonMouseDown(this.mItemButtons[this.mCurrentButtonSelected]);
			}
		}
		/// <summary>
		/// Left release activates the highlighted slot, or closes the menu when nothing is
		/// highlighted (for example in the dead area). Right release always closes, and other
		/// buttons are ignored.
		/// </summary>
		private void OnMenuButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				if (this.mCurrentButtonSelected >= 0)
				{
					this.MenuButtonMouseUp(this.mItemButtons[this.mCurrentButtonSelected]);
					return;
				}
				PieMenu.Hide();
				return;
			}
			else
			{
				if (eventArgs.MouseKey == MouseKeys.kMouseRight)
				{
					PieMenu.Hide();
					return;
				}
				return;
			}
		}
		/// <summary>
		/// Direction tracking through OnMouseMove runs only while the hit mask has focus; the
		/// handler is removed again when focus is lost.
		/// </summary>
		private void OnHitMaskFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			sender.MouseMove += new UIEventHandler<UIMouseEventArgs>(this.OnMouseMove);
		}
		/// <summary>
		/// Clears the highlight before unsubscribing, so no button stays lit once the pointer
		/// leaves the menu area.
		/// </summary>
		private void OnHitMaskFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (this.mCurrentButtonSelected >= 0)
			{
				this.MenuButtonFocusChange(this.mItemButtons[this.mCurrentButtonSelected], false);
				this.mCurrentButtonSelected = -1;
			}
			sender.MouseMove -= new UIEventHandler<UIMouseEventArgs>(this.OnMouseMove);
		}
		private void OnHitMaskMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft && this.mCurrentButtonSelected >= 0)
			{
				this.MenuButtonMouseDown(this.mItemButtons[this.mCurrentButtonSelected]);
			}
		}
		private void OnHitMaskMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
			{
				if (this.mCurrentButtonSelected >= 0)
				{
					this.MenuButtonMouseUp(this.mItemButtons[this.mCurrentButtonSelected]);
					return;
				}
				PieMenu.Hide();
				return;
			}
			else
			{
				if (eventArgs.MouseKey == MouseKeys.kMouseRight)
				{
					PieMenu.Hide();
					return;
				}
				return;
			}
		}
		/// <summary>
		/// Changes highlight only when the slot under the pointer direction changes, and turns off
		/// the old slot before lighting the new one.
		/// </summary>
		private void OnMouseMove(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			int buttonIndex = this.GetButtonIndex(eventArgs.MousePosition);
			if (buttonIndex != this.mCurrentButtonSelected)
			{
				if (this.mCurrentButtonSelected >= 0)
				{
					this.MenuButtonFocusChange(this.mItemButtons[this.mCurrentButtonSelected], false);
				}
				this.mCurrentButtonSelected = buttonIndex;
				if (this.mCurrentButtonSelected >= 0)
				{
					this.MenuButtonFocusChange(this.mItemButtons[this.mCurrentButtonSelected], true);
				}
			}
		}
		/// <summary>
		/// Ignores focus events bubbled from the back button's children.
		/// </summary>
		private void OnBackButtonFocusAcquired(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.FocusChangeWindow == sender)
			{
				Text text = sender.GetChildByID(2396051221u, false) as Text;
				text.TextColor = this.mTextHighlightedColor;
			}
		}
		private void OnBackButtonFocusLost(WindowBase sender, UIFocusChangeEventArgs eventArgs)
		{
			if (eventArgs.FocusChangeWindow == sender)
			{
				Text text = sender.GetChildByID(2396051221u, false) as Text;
				text.TextColor = this.mTextRegularColor;
			}
		}
		/// <summary>
		/// Returns from the picker to the ring: unhooks row selection, swaps the panels back and
		/// empties the picker.
		/// </summary>
		private void OnBackButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			this.mObjectPicker.RowSelected -= new ObjectPicker.ObjectPickerSelectionChanged(this.OnRowSelected);
			this.mObjectPickerPanel.Visible = false;
			this.mPieMenuContainer.Visible = true;
			this.mPickingItem = null;
			this.mObjectPicker.Populate(null, null, 0);
		}
		/// <summary>
		/// Starts a picker for an item that has a list. The title delegate gets a null selection
		/// for the initial caption. Panel sizing and placement happen later, in
		/// OnPickerPopulationFinished, once the table has been filled.
		/// </summary>
		private void ShowObjectPicker(WindowBase sender)
		{
			MenuItem menuItem = sender.Tag as MenuItem;
			if (menuItem != null)
			{
				this.mPickingItem = menuItem;
				this.mPickingSender = sender;
				if (menuItem.mTitleDelegate != null)
				{
					string title = string.Empty;
					string tooltip = string.Empty;
					menuItem.mTitleDelegate(null, ref title, ref tooltip);
					this.mObjectPickerText.Caption = title;
					this.mObjectPickerText.TooltipText = tooltip;
				}
				else
				{
					this.mObjectPickerText.Caption = menuItem.mName;
				}
				this.mObjectPicker.Area = this.mDefaultObjectPickerArea;
				this.mObjectPicker.RowSelected += new ObjectPicker.ObjectPickerSelectionChanged(this.OnRowSelected);
				this.mObjectPicker.Populate(menuItem.mListObjs, menuItem.mHeaders, menuItem.mNumSelectableRows);
			}
		}
		/// <summary>
		/// Sizes and places the picker panel after population. Without an item and sender, as when
		/// Populate was called to empty the picker, it does nothing.
		/// </summary>
		private void OnPickerPopulationFinished()
		{
			if (this.mPickingItem != null && this.mPickingSender != null)
			{
				this.mObjectPicker.Position = this.mDefaultObjectPickerArea.TopLeft;
				this.mObjectPickerPanelInset.Area = this.mDefaultObjectPickerPanelInsetArea;
				this.mObjectPickerBackgroundWin.Area = this.mOriginalBackgroundWinArea;
				this.mObjectPickerOutlineWin.Area = this.mOriginalPickerOutlineArea;
				Rect area = this.mObjectPickerPanel.Area;
				area.Width = this.mObjectPicker.Area.Width + this.mObjectPickerOffset.x;
				area.Height = this.mObjectPicker.Area.Height + this.mObjectPickerOffset.y;
				// Any value other than one selectable row needs the confirm button. It adds a row
				// of button height plus 4 (a 24 px button adds 28) and shrinks the background and
				// outline by the same amount. The button starts disabled until rows are chosen.
				if (this.mPickingItem.mNumSelectableRows != 1)
				{
					float buttonRowHeight = (float)this.mPickerButton.Area.Height + 4f;
					area.Height += buttonRowHeight;
					Rect area2 = this.mObjectPickerBackgroundWin.Area;
					area2.Height -= buttonRowHeight;
					this.mObjectPickerBackgroundWin.Area = area2;
					area2 = this.mObjectPickerOutlineWin.Area;
					area2.Height -= buttonRowHeight;
					this.mObjectPickerOutlineWin.Area = area2;
					this.mPickerButton.Visible = true;
					this.mPickerButton.Enabled = false;
				}
				else
				{
					this.mPickerButton.Visible = false;
				}
				// More than one list means tabs: the panel grows by the tab height, and the
				// picker, background and outline move down by it.
				if (this.mPickingItem.mListObjs.Count > 1)
				{
					float tabHeight = (float)this.mObjectPicker.TabArea.Height;
					area.Height += tabHeight;
					this.mObjectPicker.Position = new Vector2(this.mObjectPicker.Area.TopLeft.x, (float)Math.Round((double)(this.mObjectPicker.Area.TopLeft.y + tabHeight)));
					this.mObjectPickerBackgroundWin.Area = new Rect(this.mObjectPickerBackgroundWin.Area.TopLeft.x, this.mObjectPickerBackgroundWin.Area.TopLeft.y + tabHeight, this.mObjectPickerBackgroundWin.Area.BottomRight.x, this.mObjectPickerBackgroundWin.Area.BottomRight.y);
					this.mObjectPickerOutlineWin.Area = new Rect(this.mObjectPickerOutlineWin.Area.TopLeft.x, this.mObjectPickerOutlineWin.Area.TopLeft.y + tabHeight, this.mObjectPickerOutlineWin.Area.BottomRight.x, this.mObjectPickerOutlineWin.Area.BottomRight.y);
				}
				this.mObjectPickerPanel.Area = area;
				// Anchoring prefers the sender's left hotspot, then its right one, then its centre
				// one. With the left hotspot the panel's top-left sits on it and the back button
				// moves to x 0. Otherwise the back button sits at the panel's right edge.
				Window window = this.mPickingSender.GetChildByID(2396051224u, false) as Window;
				if (window != null)
				{
					Vector2 position = this.mObjectPickerBackButton.Position;
					position.x = 0f;
					position.y = (float)Math.Round((double)position.y);
					this.mObjectPickerBackButton.Position = position;
					this.mObjectPickerPanel.Position = this.mContainer.ScreenToWindow(window.WindowToScreen(new Vector2(0f, 0f)));
				}
				else
				{
					Vector2 position = this.mObjectPickerBackButton.Position;
					position.x = this.mObjectPickerPanel.Area.Width - this.mObjectPickerBackButton.Area.Width;
					this.mObjectPickerBackButton.Position = position;
					window = (this.mPickingSender.GetChildByID(2396051223u, false) as Window);
					if (window != null)
					{
						// Puts the panel's right edge on the right hotspot.
						position = this.mContainer.ScreenToWindow(window.WindowToScreen(new Vector2(0f, 0f)));
						position.x -= this.mObjectPickerPanel.Area.Width;
						position.x = (float)Math.Round((double)position.x);
						position.y = (float)Math.Round((double)position.y);
						this.mObjectPickerPanel.Position = position;
					}
					else
					{
						window = (this.mPickingSender.GetChildByID(2396051225u, false) as Window);
						if (window != null)
						{
							position = this.mContainer.ScreenToWindow(window.WindowToScreen(new Vector2(0f, 0f)));
							position.x = (float)Math.Round((double)position.x);
							position.y = (float)Math.Round((double)position.y);
							// Puts the back button's centre over the hotspot. The panel's left
							// edge becomes hotspot minus width plus half the back width, and the
							// back button sits width minus back width into the panel.
							position.x -= this.mObjectPickerPanel.Area.Width - this.mObjectPickerBackButton.Area.Width / 2f;
							this.mObjectPickerPanel.Position = position;
						}
					}
				}
				// Shifts the panel back inside the main window. When it moves, the cursor is
				// placed on the back button's centre so the pointer stays over the panel.
				Rect panelArea = this.mObjectPickerPanel.Area;
				Rect screenArea = UIManager.GetMainWindow().Area;
				float shiftX = 0f;
				float shiftY = 0f;
				if (panelArea.TopLeft.x < screenArea.TopLeft.x)
				{
					shiftX = screenArea.TopLeft.x - panelArea.TopLeft.x;
				}
				else if (panelArea.BottomRight.x > screenArea.BottomRight.x)
				{
					shiftX = screenArea.BottomRight.x - panelArea.BottomRight.x;
				}
				if (panelArea.TopLeft.y < screenArea.TopLeft.y)
				{
					shiftY = screenArea.TopLeft.y - panelArea.TopLeft.y;
				}
				else if (panelArea.BottomRight.y > screenArea.BottomRight.y)
				{
					shiftY = screenArea.BottomRight.y - panelArea.BottomRight.y;
				}
				if (shiftX != 0f || shiftY != 0f)
				{
					Vector2 panelPosition = this.mObjectPickerPanel.Position;
					panelPosition.x += shiftX;
					panelPosition.y += shiftY;
					this.mObjectPickerPanel.Position = panelPosition;
					Vector2 cursorPosition = this.mObjectPickerBackButton.WindowToScreen(new Vector2(0f, 0f));
					cursorPosition.x += this.mObjectPickerBackButton.Area.Width / 2f;
					cursorPosition.y += this.mObjectPickerBackButton.Area.Height / 2f;
					UIManager.SetCursorPosition(cursorPosition);
				}
				this.mObjectPickerPanel.Visible = true;
				this.mPieMenuContainer.Visible = false;
			}
		}
		/// <summary>
		/// Runs on each row selection: the title delegate rewrites caption and tooltip from the
		/// chosen rows, and the test delegate, if any, decides whether the confirm button is
		/// enabled.
		/// </summary>
		private void OnRowSelected(List<ObjectPicker.RowInfo> selectedRows)
		{
			Audio.StartSound("ui_tertiary_button");
			if (this.mPickingItem != null && this.mPickingItem.mTitleDelegate != null)
			{
				string title = this.mObjectPickerText.Caption;
				string tooltip = this.mObjectPickerText.TooltipText;
				this.mPickingItem.mTitleDelegate(selectedRows, ref title, ref tooltip);
				this.mObjectPickerText.Caption = title;
				this.mObjectPickerText.TooltipText = tooltip;
			}
			bool anySelected = selectedRows != null && selectedRows.Count > 0;
			if (this.mPickingItem.mPickerTestDelegate != null)
			{
				List<object> selectedItems = new List<object>();
				if (selectedRows != null)
				{
					using (List<ObjectPicker.RowInfo>.Enumerator enumerator = selectedRows.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							ObjectPicker.RowInfo row = enumerator.Current;
							selectedItems.Add(row.Item);
						}
					}
				}
				GreyedOutTooltipCallback toolTipCallback = null;
				// A failing test disables the button and shows the callback's text as its tooltip.
				// A passing test enables it only when at least one row is selected.
				if (!this.mPickingItem.mPickerTestDelegate(selectedItems, ref toolTipCallback))
				{
					this.mPickerButton.Enabled = false;
					this.mPickerButton.TooltipText = ((toolTipCallback == null) ? null : toolTipCallback());
				}
				else
				{
					this.mPickerButton.Enabled = anySelected;
					this.mPickerButton.TooltipText = this.mPickerButtonDefaultTooltipText;
				}
			}
			else
			{
				this.mPickerButton.Enabled = anySelected;
				this.mPickerButton.TooltipText = this.mPickerButtonDefaultTooltipText;
			}
		}
		/// <summary>
		/// Confirm path for multi-row pickers. The selection is copied into the item before
		/// SelectItem so MenuItemSelected handlers can read it, and then the picker is emptied and
		/// unhooked.
		/// </summary>
		private void OnPickerButton(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			this.mPickingItem.mPickedObjects = this.mObjectPicker.Selected;
			eventArgs.Handled = true;
			this.SelectItem(this.mPickingItem);
			this.mPickingItem = null;
			this.mObjectPicker.Populate(null, null, 0);
			this.mObjectPicker.RowSelected -= new ObjectPicker.ObjectPickerSelectionChanged(this.OnRowSelected);
			PieMenu.Hide();
		}
		/// <summary>
		/// Selection path raised directly by the picker: the given rows become the item's picked
		/// objects, and the menu closes as in OnPickerButton.
		/// </summary>
		public void OnPickerSelected(List<ObjectPicker.RowInfo> selectedRows)
		{
			Audio.StartSound("ui_piemenu_secondary");
			this.mPickingItem.mPickedObjects = selectedRows;
			this.SelectItem(this.mPickingItem);
			this.mPickingItem = null;
			this.mObjectPicker.Populate(null, null, 0);
			this.mObjectPicker.RowSelected -= new ObjectPicker.ObjectPickerSelectionChanged(this.OnRowSelected);
			PieMenu.Hide();
		}
		/// <summary>
		/// Any table change disables confirm until OnRowSelected runs again.
		/// </summary>
		private void OnPickerTableChanged()
		{
			this.mPickerButton.Enabled = false;
		}
		/// <summary>
		/// Disabled items never change highlight. For other buttons this sets or clears the same
		/// draw-state bit on the button, its icon and its split piece, raises MenuItemHighlighted,
		/// and picks the caption colour from the item's icon style.
		/// </summary>
		private void MenuButtonFocusChange(WindowBase win, bool bAcquired)
		{
			MenuItem menuItem = win.Tag as MenuItem;
			if (menuItem == null || menuItem.mStyle != MenuItem.Style.Disabled)
			{
				WindowBase icon = win.GetChildByID(2u, false);
				WindowBase splitPiece = win.GetChildByID(3u, false);
				if (bAcquired)
				{
					win.DrawState |= 2u;
					icon.DrawState |= 2u;
					if (splitPiece != null)
					{
						splitPiece.DrawState |= 2u;
					}
				}
				else
				{
					// Clears only the bit set above, leaving the disabled bit that SetupButton
					// manages untouched.
					win.DrawState &= 4294967293u;
					icon.DrawState &= 4294967293u;
					if (splitPiece != null)
					{
						splitPiece.DrawState &= 4294967293u;
					}
				}
				if (PieMenu.MenuItemHighlighted != null)
				{
					PieMenu.MenuItemHighlighted(win.Tag as MenuItem, bAcquired);
				}
				Text text = win.GetChildByID(1u, false) as Text;
				if (menuItem != null && menuItem.mIconStyle == MenuItem.IconStyle.Opportunity)
				{
					text.TextColor = (bAcquired ? this.mTextOpportunityHighlightedColor : this.mTextOpportunityRegularColor);
				}
				else
				{
					text.TextColor = (bAcquired ? this.mTextHighlightedColor : this.mTextRegularColor);
				}
				SimHeadUpdater.SetInFocus(bAcquired);
			}
		}
		private void MenuButtonMouseDown(Window menuWin)
		{
		}
		/// <summary>
		/// Central activation logic. Disabled items are ignored, and the return button
		/// (MenuButtonReturn) goes back one level. A leaf opens the picker when it has a list and
		/// otherwise selects and closes. A split item acts like a leaf, a More item turns the page
		/// in place, and any other parent opens a submenu centred on the cursor.
		/// </summary>
		private void MenuButtonMouseUp(Window menuWin)
		{
			MenuItem menuItem = menuWin.Tag as MenuItem;
			if (menuItem != null)
			{
				if (menuItem.mStyle == MenuItem.Style.Disabled)
				{
					return;
				}
				Audio.StartSound("ui_piemenu_secondary");
				if (menuWin.ID == 2396050972u)
				{
					// Stack trace with one open submenu: the root is at index 0 and the submenu at
					// 1. Pre-decrementing reads index 0, and the return pointer drops to -1, so no
					// return button is shown. SetupPieMenuButtons pushes to index 1 again, and the
					// final decrement leaves the pointer at 0 on the root's centre.
					this.mCurrent = this.ValidateMenuStructure(menuItem.mParent);
					Vector2 vector = this.mPositionStack[--this.mPositionStackPtr];
					bool returnButtonVisible = false;
					// With deeper nesting, the previous level's return item is popped and set up
					// again, which pushes it back; the return stack therefore ends one entry
					// shorter than before.
					if (--this.mReturnButtonStackPtr >= 0)
					{
						MenuItem[] returnButtonStack = this.mReturnButtonStack;
						int returnButtonIndex;
						this.mReturnButtonStackPtr = (returnButtonIndex = this.mReturnButtonStackPtr) - 1;
						this.SetupReturnButton(returnButtonStack[returnButtonIndex], vector);
						returnButtonVisible = true;
					}
					this.SetupPieMenuButtons(this.mCurrent, vector, returnButtonVisible);
					this.mPositionStackPtr--;
					return;
				}
				if (menuItem.ChildCount == 0)
				{
					if (menuItem.mListObjs != null)
					{
						this.ShowObjectPicker(menuWin);
						return;
					}
					this.SelectItem(menuItem);
					PieMenu.Hide();
					return;
				}
				else
				{
					if (menuItem.mStyle == MenuItem.Style.Split)
					{
						if (menuItem.mListObjs != null)
						{
							this.ShowObjectPicker(menuWin);
							return;
						}
						this.SelectItem(menuItem);
						PieMenu.Hide();
						return;
					}
					else
					{
						this.mCurrent = this.ValidateMenuStructure(menuItem);
						if (menuItem.mStyle == MenuItem.Style.More)
						{
							// Post-decrement reads the current top and lowers the pointer by one.
							// SetupPieMenuButtons then pushes into the same slot, so the next page
							// opens at the same centre and the stack depth does not change.
							bool returnButtonVisible = this.mItemButtons[12].Visible;
							MenuItem menu = this.mCurrent;
							Vector2[] positionStack = this.mPositionStack;
							int positionIndex;
							this.mPositionStackPtr = (positionIndex = this.mPositionStackPtr) - 1;
							this.SetupPieMenuButtons(menu, positionStack[positionIndex], returnButtonVisible);
							return;
						}
						// SetupReturnButton comes before the ring so the ring radius accounts for
						// the return button's width.
						Vector2 cursorPosition = UIManager.GetCursorPosition();
						this.SetupReturnButton(menuItem, cursorPosition);
						this.SetupPieMenuButtons(this.mCurrent, cursorPosition, true);
						return;
					}
				}
			}
			else
			{
				Audio.StartSound("ui_piemenu_secondary");
				if (menuItem.mListObjs != null)
				{
					this.ShowObjectPicker(menuWin);
					return;
				}
				this.SelectItem(menuItem);
				PieMenu.Hide();
				return;
			}
		}
		/// <summary>
		/// Escape closes the menu only while it is shown, and marks the trigger handled.
		/// </summary>
		private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
		{
			if (kESCKeyTrigger == eventArgs.TriggerCode && PieMenu.IsVisible)
			{
				Audio.StartSound("ui_build_cancel");
				PieMenu.Hide();
				eventArgs.Handled = true;
			}
		}
		/// <summary>
		/// Clicking the head preview with either main mouse button closes the menu.
		/// </summary>
		public void OnHeadMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			if (eventArgs.MouseKey == MouseKeys.kMouseLeft || eventArgs.MouseKey == MouseKeys.kMouseRight)
			{
				PieMenu.Hide();
			}
		}
		private void OnGameStateChanged(Responder.GameSubState previousState, Responder.GameSubState newState)
		{
			if (PieMenu.IsVisible)
			{
				PieMenu.Hide();
			}
		}
		/// <summary>
		/// Menus of up to twelve children are returned as they are. Larger ones become a ring of
		/// generated More pages of eleven children each plus one More child leading to the next
		/// page, and the last page leads back to the first. For example, 25 children give pages
		/// holding 11, 11 and 3 items, plus a More entry each.
		/// </summary>
		private MenuItem ValidateMenuStructure(MenuItem menu)
		{
			uint childCount = (uint)menu.ChildCount;
			if (childCount <= 12u)
			{
				return menu;
			}
			uint remaining = childCount;
			int pageCount = 1;
			// Counts pages: 25 becomes 14 and then 3, which gives three pages; exactly 13 gives
			// two pages of 11 and 2.
			while (remaining > 11u)
			{
				remaining -= 11u;
				pageCount++;
			}
			MenuItem[] pages = new MenuItem[pageCount];
			pages[pageCount - 1] = menu;
			remaining = childCount;
			int childIndex = 0;
			for (int i = 0; i < pageCount; i++)
			{
				MenuItem menuItem = new MenuItem();
				ILocalizationModel localizationModel = Responder.Instance.LocalizationModel;
				menuItem.mName = localizationModel.LocalizeString("Gameplay/Socializing:More", new object[0]);
				menuItem.mStyle = MenuItem.Style.More;
				menuItem.mTree = this.mTree;
				pages[i] = menuItem;
				uint pageSize = Math.Min(remaining, 11u);
				for (int j = 0; j < (int)pageSize; j++)
				{
					menuItem.AddChild(menu[childIndex++]);
				}
				remaining -= pageSize;
			}
			// Links each page to the next and the last page back to the first, so repeated More
			// clicks cycle through every page.
			for (int k = 1; k < pageCount; k++)
			{
				pages[k - 1].PushChild(pages[k]);
			}
			pages[pageCount - 1].PushChild(pages[0]);
			return pages[0];
		}
		/// <summary>
		/// Lays out one menu level around origin. It hides the old buttons, computes a location and
		/// slot for each child, sizes and places each button, shifts the whole group into the main
		/// window, records the centre, and sizes the hit mask. It shows the buttons only at the
		/// end.
		/// </summary>
		private void SetupPieMenuButtons(MenuItem menu, Vector2 origin, bool returnButtonVisible)
		{
			int childCount = (int)(menu.ChildCount);
			// When the return button stays visible, slot 12 is left alone because
			// SetupReturnButton has just configured it.
			int buttonsToClear = returnButtonVisible ? 12 : 13;
			for (int i = 0; i < buttonsToClear; i++)
			{
				this.mItemButtons[i].Visible = false;
				this.mItemButtons[i].Tag = null;
			}
			this.mObjectPickerPanel.Visible = false;
			this.mPieMenuContainer.Visible = true;
			Vector2[] locations = new Vector2[(int)((UIntPtr)childCount)];
			this.ComputeRadialLocations(ref locations, (uint)childCount);
			this.DetermineButtonIndices(ref locations, (uint)childCount);
			this.mButtonCount = (uint)childCount;
			// Starts from an inverted, infinitely large rectangle so the first union yields
			// exactly the first button's area.
			Rect rect = new Rect(3.40282347E+38f, 3.40282347E+38f, -3.40282347E+38f, -3.40282347E+38f);
			uint locationIndex = 0u;
			foreach (MenuItem child in menu)
			{
				// The first child takes location 0 (the top); later children take locations
				// count-1, count-2 and so on down to 1, which means increasing angle. With four
				// children at radius 80, they land at (0,-80), (80,0), (0,80) and (-80,0).
				if (locationIndex == 0u)
				{
					Rect buttonRect = this.SetupButton(child, this.mButtonIndices[(int)((UIntPtr)locationIndex)], origin, locations[(int)((UIntPtr)locationIndex)]);
					rect = Rect.Union(rect, buttonRect);
					locationIndex = this.mButtonCount - 1u;
				}
				else
				{
					Rect buttonRect = this.SetupButton(child, this.mButtonIndices[(int)((UIntPtr)locationIndex)], origin, locations[(int)((UIntPtr)locationIndex)]);
					rect = Rect.Union(rect, buttonRect);
					locationIndex -= 1u;
				}
			}
			float shiftX = 0f;
			float shiftY = 0f;
			Rect area = UIManager.GetMainWindow().Area;
			// Shifts back inside the main window along each axis. A bounding box larger than the
			// window is aligned to the left or top edge.
			if (rect.TopLeft.x < area.TopLeft.x)
			{
				shiftX = area.TopLeft.x - rect.TopLeft.x;
			}
			else if (rect.BottomRight.x > area.BottomRight.x)
			{
				shiftX = area.BottomRight.x - rect.BottomRight.x;
			}
			if (rect.TopLeft.y < area.TopLeft.y)
			{
				shiftY = area.TopLeft.y - rect.TopLeft.y;
			}
			else if (rect.BottomRight.y > area.BottomRight.y)
			{
				shiftY = area.BottomRight.y - rect.BottomRight.y;
			}
			// The stored centre includes the shift, so GetButtonIndex, a later return and the head
			// preview all use the corrected position.
			this.mPositionStack[++this.mPositionStackPtr] = origin + new Vector2(shiftX, shiftY);
			// The hit mask covers the buttons' bounding box plus the authored padding on every
			// side, so pointer direction is tracked a little beyond the buttons.
			Rect hitMaskArea = new Rect(rect.TopLeft - this.mPieMenuHitMaskPadding, rect.BottomRight + this.mPieMenuHitMaskPadding);
			hitMaskArea = Rect.Offset(hitMaskArea, shiftX, shiftY);
			this.mPieMenuHitMask.Area = hitMaskArea;
			if (shiftX != 0f || shiftY != 0f)
			{
				locationIndex = 0u;
				while ((ulong)locationIndex < (ulong)((long)childCount))
				{
					uint buttonIndex = this.mButtonIndices[(int)((UIntPtr)locationIndex)];
					Rect buttonArea = Rect.Offset(this.mItemButtons[(int)((UIntPtr)buttonIndex)].Area, shiftX, shiftY);
					this.mItemButtons[(int)((UIntPtr)buttonIndex)].Area = buttonArea;
					locationIndex += 1u;
				}
				Rect returnButtonArea = Rect.Offset(this.mItemButtons[12].Area, shiftX, shiftY);
				this.mItemButtons[12].Area = returnButtonArea;
				// After a shift the cursor is moved onto the new centre, so the pointer's
				// direction from the centre matches what the user sees.
				UIManager.SetCursorPosition(this.mItemButtons[12].Parent.WindowToScreen(this.mPositionStack[this.mPositionStackPtr]));
			}
			locationIndex = 0u;
			while ((ulong)locationIndex < (ulong)((long)childCount))
			{
				uint buttonIndex = this.mButtonIndices[(int)((UIntPtr)locationIndex)];
				this.mItemButtons[(int)((UIntPtr)buttonIndex)].Visible = true;
				locationIndex += 1u;
			}
		}
		/// <summary>
		/// Places button 12 centred at origin with no ring offset and records its item for a later
		/// return. It must run before SetupPieMenuButtons, whose radius calculation reads this
		/// button's visibility and width.
		/// </summary>
		private void SetupReturnButton(MenuItem item, Vector2 origin)
		{
			this.SetupButton(item, 12u, origin, default(Vector2));
			this.mReturnButtonStack[++this.mReturnButtonStackPtr] = item;
			this.mItemButtons[12].Visible = true;
		}
		/// <summary>
		/// Assigns icon art from the item's icon style. None, or a missing trait or thumbnail key,
		/// hides the icon and returns early. A style with no matching case keeps whatever images
		/// the drawable already had.
		/// </summary>
		private void SetupIcon(Window icon, MenuItem item)
		{
			StdDrawable stdDrawable = icon.Drawable as StdDrawable;
			if (stdDrawable != null)
			{
				switch (item.mIconStyle)
				{
				case MenuItem.IconStyle.None:
					icon.Visible = false;
					return;
				case MenuItem.IconStyle.Opportunity:
					stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sIconImages[0];
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sIconImages[1];
					stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sIconImages[2];
					break;
				case MenuItem.IconStyle.Trait:
					if (item.mIconKey != ResourceKey.kInvalidResourceKey)
					{
						UIImage uIImage = UIManager.LoadUIImage(item.mIconKey);
						stdDrawable[DrawableBase.ControlStates.kNormal] = uIImage;
						stdDrawable[DrawableBase.ControlStates.kHighlighted] = uIImage;
						stdDrawable[DrawableBase.ControlStates.kActive] = uIImage;
					}
					else
					{
						icon.Visible = false;
						return;
					}
					break;
				case MenuItem.IconStyle.Posture:
				{
					UIImage postureIcon = Responder.Instance.HudModel.PostureIcon;
					stdDrawable[DrawableBase.ControlStates.kNormal] = postureIcon;
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = postureIcon;
					stdDrawable[DrawableBase.ControlStates.kActive] = postureIcon;
					break;
				}
				case MenuItem.IconStyle.Immediate:
					stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sIconImages[6];
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sIconImages[7];
					stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sIconImages[8];
					break;
				case MenuItem.IconStyle.CustomThumbnail:
					if (item.mIconThumbnailKey != ThumbnailKey.kInvalidThumbnailKey)
					{
						UIImage uIImage2 = UIUtils.GetUIImageFromThumbnailKey(item.mIconThumbnailKey);
						stdDrawable[DrawableBase.ControlStates.kNormal] = uIImage2;
						stdDrawable[DrawableBase.ControlStates.kHighlighted] = uIImage2;
						stdDrawable[DrawableBase.ControlStates.kActive] = uIImage2;
					}
					else
					{
						icon.Visible = false;
						return;
					}
					break;
				case MenuItem.IconStyle.Online:
					stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sIconImages[9];
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sIconImages[10];
					stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sIconImages[11];
					break;
				}
			}
			// Reached for every shown icon, including when the drawable is not a StdDrawable.
			icon.Invalidate();
			icon.Visible = true;
		}
		/// <summary>
		/// Picks background art by style and slot: split items use columns 4 to 7 and hit mask 1
		/// and show the ellipsis, opportunity items use columns 8 to 11 and mask 2, and others use
		/// columns 0 to 3 and mask 0. The return button keeps its authored art.
		/// </summary>
		private void SetupImages(Window button, MenuItem.Style style, uint index, MenuItem.IconStyle iconStyle)
		{
			if (index == 12u)
			{
				return;
			}
			StdDrawable stdDrawable = button.Drawable as StdDrawable;
			Button button2 = button.GetChildByID(4u, false) as Button;
			Window window = button.GetChildByID(3u, false) as Window;
			if (style == MenuItem.Style.Split)
			{
				stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 4];
				stdDrawable[DrawableBase.ControlStates.kDisabled] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 5];
				stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 6];
				stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 7];
				stdDrawable.HitMask = PieMenu.sPieMenuHitMasks[(int)((UIntPtr)index), 1];
				if (window != null)
				{
					// Only slots 0 and 6 have a split piece; slot 0 uses row 12 and slot 6 uses
					// row 13.
					uint splitRow = (index == 0u) ? 12u : 13u;
					stdDrawable = (window.Drawable as StdDrawable);
					stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 4];
					stdDrawable[DrawableBase.ControlStates.kDisabled] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 5];
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 6];
					stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 7];
				}
				button2.Visible = true;
			}
			else
			{
				if (iconStyle != MenuItem.IconStyle.Opportunity)
				{
					stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 0];
					stdDrawable[DrawableBase.ControlStates.kDisabled] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 1];
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 2];
					stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 3];
					stdDrawable.HitMask = PieMenu.sPieMenuHitMasks[(int)((UIntPtr)index), 0];
					if (window != null)
					{
						uint splitRow = (index == 0u) ? 12u : 13u;
						stdDrawable = (window.Drawable as StdDrawable);
						stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 0];
						stdDrawable[DrawableBase.ControlStates.kDisabled] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 1];
						stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 2];
						stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 3];
					}
					button2.Visible = false;
				}
				else
				{
					stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 8];
					stdDrawable[DrawableBase.ControlStates.kDisabled] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 9];
					stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 10];
					stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)index), 11];
					stdDrawable.HitMask = PieMenu.sPieMenuHitMasks[(int)((UIntPtr)index), 2];
					if (window != null)
					{
						uint splitRow = (index == 0u) ? 12u : 13u;
						stdDrawable = (window.Drawable as StdDrawable);
						stdDrawable[DrawableBase.ControlStates.kNormal] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 8];
						stdDrawable[DrawableBase.ControlStates.kDisabled] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 9];
						stdDrawable[DrawableBase.ControlStates.kHighlighted] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 10];
						stdDrawable[DrawableBase.ControlStates.kActive] = PieMenu.sPieMenuBGImages[(int)((UIntPtr)splitRow), 11];
					}
					button2.Visible = false;
				}
			}
			button.Invalidate();
		}
		/// <summary>
		/// Sizes one button to its caption and places it at origin plus ring offset plus its
		/// authored offset, rounded to whole pixels. It returns the final area so the caller can
		/// build a bounding box.
		/// </summary>
		private Rect SetupButton(MenuItem item, uint index, Vector2 origin, Vector2 offset)
		{
			Window window = this.mItemButtons[(int)((UIntPtr)index)];
			Text text = this.mItemText[(int)((UIntPtr)index)];
			Window icon = this.mItemIcons[(int)((UIntPtr)index)];
			text.Caption = item.mName;
			// AutoSize is used only to measure the caption. The authored area is restored right
			// after, so the caption box itself keeps its size.
			Rect area = text.Area;
			text.AutoSize(false);
			float width;
			width = text.Area.Width;
			text.Area = area;
			window.Tag = item;
			this.SetupImages(window, item.mStyle, index, item.mIconStyle);
			if (item.mStyle == MenuItem.Style.Disabled)
			{
				text.TextColor = ((item.mIconStyle == MenuItem.IconStyle.Opportunity) ? this.mTextOpportunityDisabledColor : this.mTextDisabledColor);
				window.TooltipText = item.mToolTip;
				// Sets the disabled draw-state bit on the button and, for slots 0 and 6, on the
				// split piece. The else branch clears the same bit.
				window.DrawState |= 1u;
				if (index == 0u || index == 6u)
				{
					Window splitPiece = window.GetChildByID(3u, false) as Window;
					if (splitPiece != null)
					{
						splitPiece.DrawState |= 1u;
					}
				}
			}
			else
			{
				text.TextColor = ((item.mIconStyle == MenuItem.IconStyle.Opportunity) ? this.mTextOpportunityRegularColor : this.mTextRegularColor);
				window.TooltipText = string.Empty;
				window.DrawState &= 4294967294u;
				if (index == 0u || index == 6u)
				{
					Window splitPiece = window.GetChildByID(3u, false) as Window;
					if (splitPiece != null)
					{
						splitPiece.DrawState &= 4294967294u;
					}
				}
			}
			// Width is the authored width plus the caption's change from the reference width, plus
			// 2, minus the icon and 4 px when the icon is hidden, but at least 55. Example: 120 +
			// 50 - 80 + 2 = 92, and with a hidden 16 px icon 72.
			float buttonWidth = this.mButtonWidths[(int)((UIntPtr)index)] + width - this.mTextWidth + 2f;
			this.SetupIcon(icon, item);
			if (!icon.Visible)
			{
				buttonWidth -= this.mIconWidth + 4f;
			}
			if (buttonWidth < 55f)
			{
				buttonWidth = 55f;
			}
			Vector2 vector = this.mButtonOffsets[(int)((UIntPtr)index)];
			// Slots 1 to 5 lie at negative x of the centre, so they keep their right edge and grow
			// away from the ring. Slots 7 to 11 keep their left edge. Slots 0, 6 and the return
			// button are centred horizontally.
			if (index != 0u && index != 6u && index != 12u)
			{
				if (index < 6u)
				{
					vector.x += (this.mButtonWidths[(int)((UIntPtr)index)] - buttonWidth);
				}
			}
			else
			{
				vector.x = -buttonWidth * 0.5f;
			}
			Vector2 topLeft = origin + offset + vector;
			topLeft.x = (float)Math.Round((double)topLeft.x);
			topLeft.y = (float)Math.Round((double)topLeft.y);
			Vector2 bottomRight = new Vector2(topLeft.x + buttonWidth, topLeft.y + window.Area.Height);
			bottomRight.x = (float)Math.Round((double)bottomRight.x);
			bottomRight.y = (float)Math.Round((double)bottomRight.y);
			Rect rect = new Rect(topLeft, bottomRight);
			this.mItemButtons[(int)((UIntPtr)index)].Area = rect;
			return rect;
		}
		/// <summary>
		/// Maps a pointer position to a slot by direction. Inside the 60x60 square around the
		/// current centre it returns -1. Otherwise it returns the used slot whose ideal position
		/// has the largest dot product with the pointer offset, which is the closest in angle
		/// because all ideal positions share one radius.
		/// </summary>
		private int GetButtonIndex(Vector2 mousePos)
		{
			int childCount = this.mCurrent.ChildCount;
			int result = -1;
			Vector2 vector = this.mPieMenuHitMask.WindowToScreen(mousePos);
			Vector2 ringCentre = this.mPositionStack[this.mPositionStackPtr];
			Rect rect = new Rect(ringCentre.x - 30f, ringCentre.y - 30f, ringCentre.x + 30f, ringCentre.y + 30f);
			if (rect.Contains(vector))
			{
				return result;
			}
			vector -= ringCentre;
			float bestDot = -3.40282347E+38f;
			for (uint i = 0u; (ulong)i < (ulong)((long)childCount); i += 1u)
			{
				int buttonIndex = (int)this.mButtonIndices[(int)((UIntPtr)i)];
				// Example: a pointer 100 px along +x from the centre gives 8000 with slot 9, whose
				// ideal position is (80, 0), and smaller values with every other slot.
				float dot = this.mButtonIdealLocations[buttonIndex].x * vector.x + this.mButtonIdealLocations[buttonIndex].y * vector.y;
				if (dot > bestDot)
				{
					bestDot = dot;
					result = buttonIndex;
				}
			}
			return result;
		}
		/// <summary>
		/// Location 0 is always slot 0. Each other location takes the ideal position nearest by
		/// squared distance, which is the nearest angle even when the ring radius differs from the
		/// ideal radius. With five children, locations at 72, 144, 216 and 288 degrees from the top
		/// map to slots 2, 5, 7 and 10.
		/// </summary>
		private void DetermineButtonIndices(ref Vector2[] locations, uint count)
		{
			this.mButtonIndices[0] = 0u;
			for (uint i = 1u; i < count; i += 1u)
			{
				float bestDistance = 3.40282347E+38f;
				for (uint slot = 0u; slot < 12u; slot += 1u)
				{
					Vector2 vector = locations[(int)((UIntPtr)i)] - this.mButtonIdealLocations[(int)((UIntPtr)slot)];
					float distance = vector.LengthSqr();
					if (distance < bestDistance)
					{
						bestDistance = distance;
						this.mButtonIndices[(int)((UIntPtr)i)] = slot;
					}
				}
			}
		}
		/// <summary>
		/// Fills count positions on a circle starting at the top angle 3π/2 and stepping by
		/// -2π/count, or -π/6 when incremental indexing is on. A count of zero fills nothing.
		/// </summary>
		private void ComputeRadialLocations(ref Vector2[] locations, uint count)
		{
			float radius = 80f;
			if (this.mItemButtons[12].Visible)
			{
				Rect area = this.mItemButtons[12].Area;
				if (area.Width > 160f)
				{
					// Widens the ring by half the return button's excess over 160, rounded: a 200
					// px return button gives a radius of 100.
					radius += (float)System.Math.Round((double)((this.mItemButtons[12].Area.Width - 160f) / 2f));
				}
			}
			double angleStep = -6.2831853071795862 / count;
			if (PieMenu.sIncrementalButtonIndexing)
			{
				angleStep = -0.52359877559829882;
			}
			double angle = 4.71238898038469;
			for (int i = 0; i < count; i++)
			{
				// angle only decreases from 3π/2, so one wrap by 2π is enough to bring a negative
				// angle into range.
				this.mAngles[i] = (float)((angle < 0.0) ? (angle + 6.2831853071795862) : angle);
				locations[i].x = (float)System.Math.Cos(angle) * radius;
				locations[i].y = (float)System.Math.Sin(angle) * radius;
				angle += angleStep;
			}
		}
		/// <summary>
		/// Plays the queue sound for every item except Immediate ones, then raises MenuItemSelected
		/// for listeners to act on.
		/// </summary>
		private void SelectItem(MenuItem item)
		{
			if (item.mIconStyle != MenuItem.IconStyle.Immediate)
			{
				Audio.StartSound("ui_queue");
			}
			if (PieMenu.MenuItemSelected != null)
			{
				PieMenu.MenuItemSelected(item);
			}
		}
		/// <summary>
		/// Loads the layout on first use. The second check depends on Init having set sInstance
		/// while the layout loaded. The head window is made clickable and hooked before Begin so a
		/// click on it closes the menu.
		/// </summary>
		public static void Show(MenuTree tree, Vector2 location)
		{
			if (PieMenu.sInstance == null)
			{
				PieMenu.Load();
			}
			if (PieMenu.sInstance != null)
			{
				PieMenu.sInstance.mHeadSceneWindow.IgnoreMouse = false;
				PieMenu.sInstance.mHeadSceneWindow.MouseUp += new UIEventHandler<UIMouseEventArgs>(PieMenu.sInstance.OnHeadMouseUp);
				PieMenu.sInstance.Begin(tree, location);
			}
		}
		public static void ShowSimHead(ObjectGuid objId)
		{
			if (PieMenu.sInstance != null)
			{
				PieMenu.sInstance.CreateSimHead(objId);
			}
		}
		/// <summary>
		/// Undoes Show's head-window hook, turns incremental indexing back off for the next menu,
		/// and ends the modal session.
		/// </summary>
		public static void Hide()
		{
			if (PieMenu.sInstance != null)
			{
				PieMenu.sInstance.mHeadSceneWindow.IgnoreMouse = true;
				PieMenu.sInstance.mHeadSceneWindow.MouseUp -= new UIEventHandler<UIMouseEventArgs>(PieMenu.sInstance.OnHeadMouseUp);
				PieMenu.sIncrementalButtonIndexing = false;
				PieMenu.sInstance.End();
			}
		}
		public static void Load()
		{
			ResourceKey key = ResourceKey.CreateUILayoutKey("HUDPieMenu", 0u);
			PieMenu.sLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.PieMenu);
		}
		/// <summary>
		/// Clears the sim head and the singleton, and releases the layout. Nothing happens when no
		/// instance exists.
		/// </summary>
		public static void Unload()
		{
			if (PieMenu.sInstance != null)
			{
				PieMenu.sInstance.ResetSimHead();
				PieMenu.sInstance = null;
				if (PieMenu.sLayout != null)
				{
					PieMenu.sLayout.Shutdown();
					PieMenu.sLayout.Dispose();
					PieMenu.sLayout = null;
				}
			}
		}
		/// <summary>
		/// True only while an instance exists and its container is shown; Begin and End switch that
		/// visibility.
		/// </summary>
		public static bool IsVisible
		{
			get
			{
				return PieMenu.sInstance != null && !(PieMenu.sInstance.mContainer == null) && PieMenu.sInstance.mContainer.Visible;
			}
		}
		/// <summary>
		/// Raised by SelectItem once the user has chosen an item, after any picker selection has
		/// been stored on it.
		/// </summary>
		public static event MenuItemSelectHandler MenuItemSelected;
		/// <summary>
		/// Raised from MenuButtonFocusChange each time a non-disabled button gains or loses the
		/// highlight.
		/// </summary>
		public static event MenuItemHighlightHandler MenuItemHighlighted;
		public static PieMenu Instance
		{
			get
			{
				return PieMenu.sInstance;
			}
		}
	}
}
