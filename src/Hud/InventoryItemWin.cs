/*
 * Drives one inventory slot window in the HUD. Its named children (background, count text,
 * thumbnail, photo clip, grab-all and insertion handles, flash and version icon) are looked up by
 * id each time they are used. Callers fill the slot by setting Thumbnail, StackItemCount,
 * Shareable and Tag, and toggle InUse, which flips bit 0 of the background draw state. During a
 * drag, UpdateHighlight maps the mouse to a before, stack or after drop using five static
 * rectangles. The first Init that finds a Grid ancestor computes those rectangles, and every slot
 * shares them. Tooltip creation and hide notifications go to the HUD model based on what Tag
 * holds.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI.Hud
{
    public class InventoryItemWin : Window
    {
        /// <summary>
        /// Child window ids passed to GetChildByID by the properties below; ProductVersion is the
        /// id of the version icon that Shareable shows or hides.
        /// </summary>
        internal enum ControlIDs : uint
        {
            // Named windows
            BackgroundWin = 0x066B7E00,
            StackNumberText = 0x066B7E01,
            ThumbnailWin = 0x066B7E02,
            GrabAllHandleWin = 0x066B7E03,
            CursorWin = 0x066B7E04,
            InsertionHandleLeftWin = 0x066B7E05,
            InsertionHandleRightWin = 0x066B7E06,
            PhotoClipWin = 0x066B7E07,
            PhotoThumbnailWin = 0x066B7E08,
            Flash = 0x066B7E09,

            // Version signifier
            ProductVersion	= 0x0DCA1880,
        }

        // Draw states of the slot background (ItemDrawState); 1 and 2 are the dimmed in-use
        // and the stacking highlight states that InUse and UpdateHighlight set.
        [Flags]
        public enum ItemDrawStateFlags : uint
        {
            kDrawStateNormal = 0x00,
            kDrawStateDimmed = 0x01,
            kDrawStateHighlight = 0x02,
            kDrawStateSelected = 0x04,
            kDrawStateDragging = 0x08,
            kDrawStateAcceptDrop = 0x10,
        }

        // Draw states of the grab-all handle; InUse sets the dimmed one.
        [Flags]
        public enum GrabAllDrawStateFlags : uint
        {
            kGrabAllDrawStateDimmed = 0x01,
        }

        /// <summary>
        /// When false, putting the slot in use forces the background draw state to exactly 1
        /// instead of only setting bit 0.
        /// </summary>
        private bool mbHasInteractions = true;
        /// <summary>
        /// Backing field of InUse; HasInteractions reads it through the property.
        /// </summary>
        private bool mbInUse;
        /// <summary>
        /// Backing field shared by StackItemCount, which clamps it at zero, and
        /// PreviewStackItemCount, which does not.
        /// </summary>
        private int mStackItemCount;
        /// <summary>
        /// Reference size of the photo thumbnail: Thumbnail scales it by the photo's aspect factors
        /// and centers the result on it.
        /// </summary>
        private readonly Vector2 kOrigPhotoThumbArea = new Vector2(50.0f, 50.0f);

        /// <summary>
        /// Each child accessor searches descendants by id on every call instead of caching, and the
        /// as-cast yields null when the window found is not of the requested type.
        /// </summary>
        public Window BackgroundWin
        {
            get { return GetChildByID((uint)ControlIDs.BackgroundWin, true) as Window; }
        }

        public Window GrabAllHandleWin
        {
            get { return GetChildByID((uint)ControlIDs.GrabAllHandleWin, true) as Window; }
        }

        public Window ThumbnailWindow
        {
            get { return GetChildByID((uint)ControlIDs.ThumbnailWin, true) as Window; }
        }

        public Window PhotoClipWindow
        {
            get { return GetChildByID((uint)ControlIDs.PhotoClipWin, true) as Window; }
        }

        public Window PhotoThumbnailWindow
        {
            get { return GetChildByID((uint)ControlIDs.PhotoThumbnailWin, true) as Window; }
        }
        
        private Text StackNumberText
        {
            get { return GetChildByID((uint)ControlIDs.StackNumberText, true) as Text; }
        }

        public Window CursorWin
        {
            get { return GetChildByID((uint)ControlIDs.CursorWin, true) as Window; }
        }

        private Window InsertionHandleLeftWin
        {
            get { return GetChildByID((uint)ControlIDs.InsertionHandleLeftWin, true) as Window; }
        }

        private Window InsertionHandleRightWin
        {
            get { return GetChildByID((uint)ControlIDs.InsertionHandleRightWin, true) as Window; }
        }

        private Window FlashWindow
        {
            get { return GetChildByID((uint)ControlIDs.Flash, true) as Window; }
        }

        private Window VersionIcon
        {
            get { return GetChildByID((uint)ControlIDs.ProductVersion, true) as Window; }
        }

        /// <summary>
        /// With interactions, setting true ORs in bit 0, so highlight state 2 becomes 3, and
        /// clearing takes 3 back to 2. With mbHasInteractions false, the state becomes exactly 1
        /// and any other bit is dropped. The grab-all handle, when present, is set to exactly 1 on
        /// entry but only loses bit 0 on exit.
        /// </summary>
        public bool InUse
        {
            get { return mbInUse; }
            set
            {
                mbInUse = value;
                if (mbInUse)
                {
                    if (mbHasInteractions)
                    {
                        // Bit 0 of the draw state is set here and cleared in the not-in-use branch,
                        // and both paths keep the other bits.
                        ItemDrawState = ItemDrawState | 0x1U;
                    }
                    else
                    {
                        ItemDrawState = 1;
                    }
                    if (GrabAllHandleWin != null)
                    {
                        GrabAllHandleWin.DrawState = 1;
                    }
                }
                else
                {
                    ItemDrawState = ItemDrawState & ~0x1U;
                    if (GrabAllHandleWin != null)
                    {
                        GrabAllHandleWin.DrawState = GrabAllHandleWin.DrawState & ~0x1U;
                    }
                }
            }
        }

        /// <summary>
        /// False whenever the slot is in use; otherwise asks the HUD model about the guid last
        /// given to ObjectToCheckForInteractions, which stays InvalidObjectGuid until set.
        /// </summary>
        public bool HasInteractions( bool isStack )
        {
            return (InUse == false && Responder.Instance.HudModel.CurrentSimHasValidInventoryInteractionsOn(mObjectGuid, isStack));
        }

        /// <summary>
        /// Write-only; it just stores the guid that HasInteractions queries.
        /// </summary>
        public ObjectGuid ObjectToCheckForInteractions
        {
            set
            {
                mObjectGuid = value;
            }
        }
        private ObjectGuid mObjectGuid = ObjectGuid.InvalidObjectGuid;

        /// <summary>
        /// Wraps an existing window handle; children are only looked up later, when the properties
        /// are read.
        /// </summary>
        public InventoryItemWin( uint winHandle )
            : base( winHandle )
        {
        }

        /// <summary>
        /// Computes the shared rectangles only while they are still empty, so the first slot that
        /// finds a Grid ancestor fixes them for every slot. A slot without a Grid ancestor leaves
        /// them empty, and a later Init tries again.
        /// </summary>
        public override void Init()
        {
            if (kBoundsStackableInsertionBefore == Rect.Empty)
            {
                // Locate first Grid ancestor
                WindowBase grid = Parent;
                // Climb the parent chain until a Grid is found or the chain ends in null.
                while (grid != null && (grid as Grid) == null)
                {
                    grid = grid.Parent;
                }

                if (grid != null)
                {
                    // The rectangles are relative to the slot's top-left corner and extend into
                    // the grid's cell gutter. For a 60 by 60 slot with a 4-pixel gutter on every
                    // side, the stackable split gives before x -4 to 15, stack 15 to 45 and after
                    // 45 to 63, each with y -4 to 63. Without stacking, the split is at 30.
                    Rect gutter = (grid as Grid).CellGutter;
                    // We extend insertion areas to creep under the "Grab all" handle and into adjacent gutter areas
                    kBoundsStackableInsertionBefore = new Rect(-gutter.TopLeft.x, -gutter.TopLeft.y, Area.Width * 0.25f, Area.Height + gutter.BottomRight.y - 1);
                    kBoundsStackableStacked = new Rect(Area.Width * 0.25f, -gutter.TopLeft.y, Area.Width * 0.75f, Area.Height + gutter.BottomRight.y - 1);
                    kBoundsStackableInsertionAfter = new Rect(Area.Width * 0.75f, -gutter.TopLeft.y, Area.Width + gutter.BottomRight.x - 1, Area.Height + gutter.BottomRight.y - 1);

                    kBoundsNoStackInsertionBefore = new Rect(-gutter.TopLeft.x, -gutter.TopLeft.y, Area.Width * 0.5f, Area.Height + gutter.BottomRight.y - 1);
                    kBoundsNoStackInsertionAfter = new Rect(Area.Width * 0.5f, -gutter.TopLeft.y, Area.Width + gutter.BottomRight.x - 1, Area.Height + gutter.BottomRight.y - 1);
                }
            }
        }

        /// <summary>
        /// Loads the slot layout and returns its window with export id 1; the result is null if
        /// that window is not an InventoryItemWin.
        /// </summary>
        static public InventoryItemWin MakeEmptySlot()
        {
            ResourceKey layoutKey = ResourceKey.CreateUILayoutKey("HUDInventoryItemWin", 0);
            Sims3.UI.Layout newItemLayout = UIManager.LoadLayout(layoutKey);

            InventoryItemWin toReturn = newItemLayout.GetWindowByExportID(1) as InventoryItemWin;

            return toReturn;
        }

        /// <summary>
        /// Negative counts are stored as 0; the count text and grab-all handle then appear only for
        /// counts above 1.
        /// </summary>
        public int StackItemCount
        {
            get { return mStackItemCount; }
            set
            {
                mStackItemCount = value;
                if (mStackItemCount < 0)
                    mStackItemCount = 0;

                UpdateItemCountText();
            }
        }

        /// <summary>
        /// Unlike StackItemCount, writes the raw value straight into the caption, with no clamping
        /// and no change to which windows are visible.
        /// </summary>
        internal int PreviewStackItemCount
        {
            get { return mStackItemCount; }
            set
            {
                mStackItemCount = value;
                StackNumberText.Caption = mStackItemCount.ToString();
            }
        }

        /// <summary>
        /// Does nothing when the count text window is missing. A count of 1 or less hides both the
        /// number and the grab-all handle.
        /// </summary>
        private void UpdateItemCountText()
        {
            if (StackNumberText != null)
            {
                if (mStackItemCount > 1)
                {
                    StackNumberText.Caption = mStackItemCount.ToString();

                    if (GrabAllHandleWin != null)
                    {
                        GrabAllHandleWin.Visible = true;
                    }
                    StackNumberText.Visible = true;
                } 
                else
                {
                    if (GrabAllHandleWin != null)
                    {
                        GrabAllHandleWin.Visible = false;
                    }
                    StackNumberText.Visible = false;
                }
            }
        }

        /// <summary>
        /// Write-only. Resolves the object's thumbnail key through the HUD model and puts the image
        /// into either the photo window or the regular thumbnail window, showing one and hiding the
        /// other.
        /// </summary>
        public ObjectGuid Thumbnail
        {
            set
            {
                ThumbnailKey key = Responder.Instance.HudModel.GetThumbnailForGameObject(value);

                ImageDrawable thumbnailDrawable = null;

                // The photo path needs both photo windows; if either is missing, even a photo key
                // falls through to the regular thumbnail window.
                if ( key.mDescKey.TypeId == 0xb2d882 &&
                     PhotoThumbnailWindow != null &&
                     PhotoClipWindow != null )
                {
                    // This is a snap shot not a real object.
                    Vector2 aspect = Responder.Instance.PhotographyModel.GetPhotographAspectRatioAndZoom( value );

                    // Size is 50 times each aspect factor, centered on the 50 by 50 area. For
                    // example, an aspect of (1.5, 1) gives 75 by 50 at position (-12.5, 0),
                    // overhanging evenly on both sides.
                    Rect phoThumbSize = PhotoThumbnailWindow.Area;
                    phoThumbSize.Width  = kOrigPhotoThumbArea.x * aspect.x;
                    phoThumbSize.Height = kOrigPhotoThumbArea.y * aspect.y;
                    PhotoThumbnailWindow.Area = phoThumbSize;

                    PhotoThumbnailWindow.Position = new Vector2(((kOrigPhotoThumbArea.x/2.0f) - (phoThumbSize.Width /2.0f)), 
                                                                ((kOrigPhotoThumbArea.y/2.0f) - (phoThumbSize.Height/2.0f)));

                    thumbnailDrawable = PhotoThumbnailWindow.Drawable as ImageDrawable;

                    PhotoClipWindow.Visible = true;
                    ThumbnailWindow.Visible = false;
                }
                else
                {
                    if ( PhotoClipWindow != null )
                    {
                        PhotoClipWindow.Visible = false;
                    }
                    ThumbnailWindow.Visible = true;
                    thumbnailDrawable = ThumbnailWindow.Drawable as ImageDrawable;
                }

                // If the chosen window's drawable is not an ImageDrawable, the windows are still
                // switched but no image is assigned.
                if (thumbnailDrawable != null)
                {
                    thumbnailDrawable.Image = UIUtils.GetUIImageFromThumbnailKey(key);
                    ThumbnailWindow.Invalidate();
                }
            }
        }

        /// <summary>
        /// Reads 0 and ignores writes when the background is missing. A write also copies the same
        /// value to the count text, so both render in the same state.
        /// </summary>
        public uint ItemDrawState
        {
            get
            {
                if (BackgroundWin == null)
                    return 0;

                return BackgroundWin.DrawState;
            }
            set
            {
                if (BackgroundWin == null)
                    return;

                BackgroundWin.DrawState = value;
                StackNumberText.DrawState = value;
            }
        }

        /// <summary>
        /// Drop position that UpdateHighlight reports relative to this slot.
        /// </summary>
        internal enum InsertionType : int
        {
            None = 0,
            Before,
            Stack,
            After
        }

        /// <summary>
        /// Tests the slot-relative rectangles in order, so where two overlap the earlier test wins.
        /// Before and After show the left or right insertion handle and reset the draw state to 0.
        /// Stack shows no handle and sets highlight state 2. A point outside every rectangle hides
        /// both handles, resets the state and returns None.
        /// </summary>
        internal InsertionType UpdateHighlight( Vector2 mousePosition, bool canStack )
        {
            if (canStack)
            {
                if (kBoundsStackableInsertionBefore.Contains(mousePosition))
                {
                    InsertionHandleLeftWin.Visible = true;
                    InsertionHandleRightWin.Visible = false;
                    ItemDrawState = 0;
                    return InsertionType.Before;
                }
                else if (kBoundsStackableStacked.Contains(mousePosition))
                {
                    InsertionHandleLeftWin.Visible = false;
                    InsertionHandleRightWin.Visible = false;
                    ItemDrawState = 2;
                    return InsertionType.Stack;
                }
                else if (kBoundsStackableInsertionAfter.Contains(mousePosition))
                {
                    InsertionHandleLeftWin.Visible = false;
                    InsertionHandleRightWin.Visible = true;
                    ItemDrawState = 0;
                    return InsertionType.After;
                }
            }
            else
            {
                if (kBoundsNoStackInsertionBefore.Contains(mousePosition))
                {
                    InsertionHandleLeftWin.Visible = true;
                    InsertionHandleRightWin.Visible = false;
                    ItemDrawState = 0;
                    return InsertionType.Before;
                }
                else if (kBoundsNoStackInsertionAfter.Contains(mousePosition))
                {
                    InsertionHandleLeftWin.Visible = false;
                    InsertionHandleRightWin.Visible = true;
                    ItemDrawState = 0;
                    return InsertionType.After;
                }
            }

            if (InsertionHandleLeftWin != null)
            {
                InsertionHandleLeftWin.Visible = false;
                InsertionHandleRightWin.Visible = false;
            }
            ItemDrawState = 0;
            return InsertionType.None;
        }

        /// <summary>
        /// False just hides the version icon. True shows it and, when its drawable is an
        /// ImageDrawable, loads the hud_pie_online PNG into it.
        /// </summary>
        public bool Shareable
        {
            set
            {
                if (!value)
                {
                    VersionIcon.Visible = false;
                    return;
                }
                VersionIcon.Visible = true;
                ImageDrawable versionDrawable = VersionIcon.Drawable as ImageDrawable;
                if (versionDrawable != null)
                {
                    versionDrawable.Image = Sims3.UI.UIUtils.GetUIImageFromThumbnailKey(new ThumbnailKey(ResourceKey.CreatePNGKey("hud_pie_online", 0), ThumbnailSize.Medium));
                    VersionIcon.Invalidate();
                }
            }
        }
        
        /// <summary>
        /// Shared by all slots and filled in once by Init; Rect.Empty marks them as not yet
        /// computed.
        /// </summary>
        static Rect kBoundsStackableInsertionBefore = Rect.Empty;
        static Rect kBoundsStackableStacked = Rect.Empty;
        static Rect kBoundsStackableInsertionAfter = Rect.Empty;
        static Rect kBoundsNoStackInsertionBefore = Rect.Empty;
        static Rect kBoundsNoStackInsertionAfter = Rect.Empty;


        //////////////////////////////////////////////////////////////////
        // Tooltips
        //
        public override ulong ShouldShowTooltip(Vector2 mousePosition, WindowBase mousedOverWindow)
        {
            // Uses this window's instance id as the tooltip key, whatever the mouse position or
            // hovered child.
            return InstanceID; 
        }

        /// <summary>
        /// Chooses by Tag. A stack of more than one shows its StackTooltip, or a localized name
        /// line plus a count line when that is empty. A one-item stack or a bare ObjectGuid goes to
        /// the HUD model. An empty stack or any other Tag gives null.
        /// </summary>
        public override Tooltip CreateTooltip(Vector2 mousePosition, WindowBase mousedOverWindow, ref Vector2 tooltipPosition)
        {
            IInventoryItemStack stack = Tag as IInventoryItemStack;
            if (stack!=null && stack.Count>0)
            {
                // A-ha!  The inventory item panel itself gave us the IInventoryItemStack implementation to identify
                // us with.

                // Ask the HUD model for another bit of indirection - the TooltipFor() thing should give us a tooltip with
                // relevant info for this object.  (InventoryItemStackModel is the most informative available)
                if (1<stack.Count)
                {
                    string tip = stack.StackTooltip;
                    if (string.IsNullOrEmpty(tip))
                    {
                        string temp = Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Stack", stack.ItemName);
                        temp = temp+"\n"+Responder.Instance.LocalizationModel.LocalizeString("Ui/Tooltip/HUD/InventoryPanel:Count", stack.Count);
                        return new SimpleTextTooltip(temp);
                    }
                    return new SimpleTextTooltip(tip);
                }
                return Responder.Instance.HudModel.GetTooltipForInventoryItem(mousePosition, mousedOverWindow, stack.TopObject, ref tooltipPosition);
            }
            else 
            {
                if (Tag is ObjectGuid)
                {
                    return Responder.Instance.HudModel.GetTooltipForInventoryItem(mousePosition, mousedOverWindow, (ObjectGuid)Tag, ref tooltipPosition);
                }
            }
            return null;
        }
        
        /// <summary>
        /// Mirrors CreateTooltip's routing, except that a stack of any count, even zero, reports
        /// its TopObject. Tags that are neither a stack nor an ObjectGuid are ignored.
        /// </summary>
        public override void NotifyTooltipHidden()
        {
            // Well...  since we don't *always* have ObjectGuids in the tag
            // (sometimes PhotoInstanceId's, amongst others) - we should check
            // for those first..
            IInventoryItemStack stack = Tag as IInventoryItemStack;
            if (stack != null)
            {
                Responder.Instance.HudModel.NotifyTooltipHidden(stack.TopObject);
                return;
            }
            else if (Tag is ObjectGuid)
            {
                Responder.Instance.HudModel.NotifyTooltipHidden((ObjectGuid)Tag);
            }
        }

        /// <summary>
        /// Removing the handler before adding it keeps at most one OnVisible subscription however
        /// often FlashIt runs. The flash window is then shown, and OnVisible hides it again when
        /// its effect finishes.
        /// </summary>
        public void FlashIt()
        {
            Window flash = FlashWindow;

            flash.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnVisible);
            flash.EffectFinished += new UIEventHandler<UIHandledEventArgs>(OnVisible);
            flash.Visible = true;
        }
        /// <summary>
        /// Ignores senders other than the flash window. For the flash window, it unsubscribes and
        /// hides it, so each FlashIt gives a single showing.
        /// </summary>
        private void OnVisible(WindowBase sender, UIEventArgs args)
        {
            if (sender.ID == (uint)ControlIDs.Flash )
            {
                sender.EffectFinished -= new UIEventHandler<UIHandledEventArgs>(OnVisible);
                sender.Visible = false;
            }
        }
    }
}
