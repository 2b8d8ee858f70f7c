/*
 * Runs the Build/Buy sell panel for an object picked with the hand tool. Init binds the panel's
 * child controls by offsets from a base control id, subscribes to the world's hand-tool callbacks
 * and registers two drag cursors. A rotate-to-move event loads the object through SetObject, which
 * fills in its name, sell price, thumbnail and whether it may be sold, then asks for the panel to
 * be shown. Completing or cancelling the sale clears the object and asks for the panel to be
 * hidden. Showing and hiding are left to whoever sets ShowHide.
 */
using Sims3.UI.Hud;

namespace Sims3.UI
{
    internal class BBSellPanelController
    {
        public BBSellPanelController()
        {
        }

        /// <summary>
        /// Must be called before any other member is used, because every control field and the
        /// hand-tool subscriptions are set up here. Each child control's id is controlIdStart plus
        /// a ControlIDs offset, so a start of 0x8FEFF000 finds the sell button at 0x8FEFF002.
        /// </summary>
        public void Init(WindowBase window, IBuildBuyModel buildBuyModel, uint controlIdStart)
        {
            mBuildBuyModel = buildBuyModel;
            mControlIDStart = controlIdStart;
            // Starts with no object, so CompleteSell sends no accept input until a hand-tool event
            // supplies a real object.
            mObjectGuid = Sims3.SimIFace.ObjectGuid.InvalidObjectGuid;

            mSellWindow = window.GetChildByID(mControlIDStart, true) as Window;
            // The panel starts hidden and stays hidden until the ShowHide subscriber reveals it.
            mSellWindow.Visible = false;

            mObjectThumbnailWindow = window.GetChildByID(mControlIDStart + + (uint)ControlIDs.ObjectThumbnail, true) as Window;

            mSellButton = window.GetChildByID(mControlIDStart + (uint)ControlIDs.SellButton, true) as Button;
            // The button is optional; without it, a sale can only be finished through CompleteSell
            // by another route, such as the Delete trigger.
            if (mSellButton != null)
            {
                mSellButton.Click += new UIEventHandler<UIButtonClickEventArgs>(OnSellButtonClick);
                mSellButton.FocusAcquired += new UIEventHandler<UIFocusChangeEventArgs>(OnSellButtonFocusChanged);
                mSellButton.FocusLost += new UIEventHandler<UIFocusChangeEventArgs>(OnSellButtonFocusChanged);
            }

            mTitleText = window.GetChildByID(mControlIDStart + (uint)ControlIDs.TitleText, true) as Text;
            mCostText = window.GetChildByID(mControlIDStart + (uint)ControlIDs.MoneyText, true) as Text;
            mInstructionText = window.GetChildByID(mControlIDStart + (uint)ControlIDs.InstructionText, true) as Text;
            mCancelText = window.GetChildByID(mControlIDStart + (uint)ControlIDs.CancelText, true) as Text;
            mNoSellText = window.GetChildByID(mControlIDStart + (uint)ControlIDs.NoSellText, true) as Text;

            // These static world callbacks are the only way an object reaches SetObject, so the
            // panel reacts only while they are subscribed.
            Sims3.SimIFace.World.OnHandToolRotateToMoveCallback += new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolRotateToMove);
            Sims3.SimIFace.World.OnHandToolEditCallback += new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolEdit);

            // Registers the valid and invalid sell cursors that OnSellButtonFocusChanged later
            // switches between.
            RegisterDragCursors();
        }

        /// <summary>
        /// The Delete key trigger finishes the sale and the Escape key trigger cancels it; other
        /// trigger codes are ignored.
        /// </summary>
        private void OnTriggerDown(WindowBase sender, UITriggerEventArgs eventArgs)
        {
            switch ((UITrigger)eventArgs.TriggerCode)
            {
                case UITrigger.DeleteKeyTrigger:
                    CompleteSell();
                    break;

                case UITrigger.EscapeKeyTrigger:
                    CancelSell();
                    break;
            }
        }

        /// <summary>
        /// Removes the cursors and the hand-tool subscriptions. Removing a new delegate works
        /// because delegates compare equal when they share the same target and method.
        /// </summary>
        public void Dispose()
        {
            UnregisterDragCursors();

            mBuildBuyModel = null;

            Sims3.SimIFace.World.OnHandToolRotateToMoveCallback -= new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolRotateToMove);
            Sims3.SimIFace.World.OnHandToolEditCallback -= new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolEdit);
        }

        /// <summary>
        /// Stops hand-tool events from reaching this panel without releasing the cursors or the
        /// model, so RegisterEvents can reconnect it later.
        /// </summary>
        public void UnregisterEvents()
        {
            Sims3.SimIFace.World.OnHandToolRotateToMoveCallback -= new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolRotateToMove);
            Sims3.SimIFace.World.OnHandToolEditCallback -= new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolEdit);
        }

        /// <summary>
        /// Removes the handlers before adding them again, so repeated calls leave exactly one
        /// subscription of each and no event fires twice.
        /// </summary>
        public void RegisterEvents()
        {
            Sims3.SimIFace.World.OnHandToolRotateToMoveCallback -= new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolRotateToMove);
            Sims3.SimIFace.World.OnHandToolEditCallback -= new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolEdit);

            Sims3.SimIFace.World.OnHandToolRotateToMoveCallback += new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolRotateToMove);
            Sims3.SimIFace.World.OnHandToolEditCallback += new Sims3.SimIFace.World.HandToolEventHandler(OnHandToolEdit);
        }

        /// <summary>
        /// Sets mCost back to 0 first, so an invalid guid leaves no price from the previous object.
        /// The caption and thumbnail updates run only when the panel window exists and the guid is
        /// valid.
        /// </summary>
        private void SetObject(Sims3.SimIFace.ObjectGuid objectGuid)
        {
            mObjectGuid = objectGuid;
            mCost = 0;

            if (mSellWindow != null
            && mObjectGuid != Sims3.SimIFace.ObjectGuid.InvalidObjectGuid)
            {
                // A null result means the object may be deleted; otherwise the string is a key
                // that is localized into the no-sell message.
                string result = Sims3.SimIFace.UserToolUtils.CheckDeleteObject(mObjectGuid);
                bool canSell = (result == null);

                if (mTitleText != null)
                {
                    string titleText = mBuildBuyModel.GetObjectCatalogName(mObjectGuid);
                    mTitleText.Caption = titleText;
                }

                if (mCostText != null)
                {
                    System.Collections.Generic.List<Sims3.SimIFace.ObjectGuid> objectsToBuy = new System.Collections.Generic.List<Sims3.SimIFace.ObjectGuid>();
                    objectsToBuy.Add(mObjectGuid);

                    // The object must pass both the delete check and the HUD's sell check.
                    // CanSellObjs also writes the sale price into mCost. When there is no cost
                    // text, this check is skipped and only the delete check counts.
                    canSell &= Responder.Instance.HudModel.CanSellObjs(objectsToBuy, out mCost);
                    mCostText.Caption = Sims3.SimIFace.EAText.GetMoneyString(mCost).ToString();
                }

                // Exactly one of the two messages is shown: the instructions when the object can
                // be sold, or the reason it cannot be sold.
                if (canSell)
                {
                    mNoSellText.Visible = false;
                    mInstructionText.Visible = true;
                }
                else
                {
                    mNoSellText.Caption = Responder.Instance.LocalizationModel.LocalizeString(result);
                    mNoSellText.Visible = true;
                    mInstructionText.Visible = false;
                }

                // Runs after mObjectGuid has been set, because the thumbnail is looked up from it.
                UpdateThumbnail();
            }
        }

        /// <summary>
        /// Reads and writes the panel window directly; the panel shown through ShowHide may be a
        /// different window.
        /// </summary>
        public bool Visible
        {
            get { return mSellWindow.Visible; }
            set { mSellWindow.Visible = value; }
        }

        private void OnSellButtonClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
        {
            CompleteSell();
        }

        /// <summary>
        /// While the sell button has focus, the cursor shows whether the current object can be
        /// deleted. When focus is lost, the override is set back to cursor id 0.
        /// </summary>
        private void OnSellButtonFocusChanged(WindowBase sender, UIFocusChangeEventArgs eventArgs)
        {
            if (eventArgs.FocusAcquired)
            {
                string result = Sims3.SimIFace.UserToolUtils.CheckDeleteObject(mObjectGuid);
                if (result == null)
                {
                    UIManager.SetOverrideCursor((uint)DragCursorIds.ValidDragCursorBB);
                }
                else
                {
                    UIManager.SetOverrideCursor((uint)DragCursorIds.InvalidDragCursorBB);
                }
            }
            else
            {
                UIManager.SetOverrideCursor(0);
            }
        }

        /// <summary>
        /// Picking up an object with the hand tool loads it and asks for the panel. An invalid
        /// object id changes nothing.
        /// </summary>
        private void OnHandToolRotateToMove(object sender, Sims3.SimIFace.World.HandToolEventArgs eventArgs)
        {
            if (eventArgs.ObjectId != Sims3.SimIFace.ObjectGuid.InvalidObjectGuid)
            {
                SetObject(eventArgs.ObjectId);
                ShowSellPanel(true);
            }
        }

        /// <summary>
        /// Any edit on a valid object other than a sell edit hides the panel. This includes events
        /// whose arguments are not edit arguments, because the cast then yields null.
        /// </summary>
        private void OnHandToolEdit(object sender, Sims3.SimIFace.World.HandToolEventArgs eventArgs)
        {
            if (eventArgs.ObjectId != Sims3.SimIFace.ObjectGuid.InvalidObjectGuid)
            {
                 Sims3.SimIFace.World.HandToolEditEventArgs HTEArgs = eventArgs as Sims3.SimIFace.World.HandToolEditEventArgs;
                if ((HTEArgs == null) || HTEArgs.EditType != Sims3.SimIFace.World.eEditTypeHandTool.HTEDT_SELL)
                {
                    ShowSellPanel(false);
                }
            }
        }

        /// <summary>
        /// The subscriber receives true to show the panel and false to hide it; nothing is shown or
        /// hidden if no one has subscribed.
        /// </summary>
        public delegate void ShowCallback(bool b);
        public ShowCallback ShowHide;

        private void ShowSellPanel(bool show)
        {
            // While the tutorial mask covers the Categories control, requests to show the panel
            // are dropped. Requests to hide it always go through. With no tutorial running,
            // IsVisible returns true and nothing is blocked.
            if (show  && !TutorialControlMask.IsVisible(TutorialControlMask.ControlIds.Categories))
            {
                return;
            }

            if (show)
            {
                // Updates the drag cursors to the current object's thumbnail before the panel
                // appears.
                UpdateDragCursors();
            }
            
            if (ShowHide != null)
            {
                ShowHide(show);
            }        
        }

        /// <summary>
        /// Loads the cursor layout and registers its two exported cursor windows under the BB
        /// cursor ids. The hotspot of each cursor is the position of its inner cursor window.
        /// </summary>
        private void RegisterDragCursors()
        {
            // Register sell cursors
            Layout cursorLayout = UIManager.LoadLayout(Sims3.SimIFace.ResourceKey.CreateUILayoutKey("HudInventoryCursors", 0));
            InventoryItemWin validSellWin = cursorLayout.GetWindowByExportID((int)DragCursorIds.ValidDragCursorWindow) as InventoryItemWin; 
            InventoryItemWin invalidSellWin = cursorLayout.GetWindowByExportID((int)DragCursorIds.InvalidDragCursorWindow) as InventoryItemWin; 

            // The cursor windows are looked up by their layout export ids (…D00, …D01) but
            // registered under separate cursor ids (…D02, …D03), which the focus handler and
            // UpdateDragCursors use.
            UIManager.RegisterWindowCursor((uint)DragCursorIds.ValidDragCursorBB, validSellWin, validSellWin.CursorWin.Position);
            UIManager.RegisterWindowCursor((uint)DragCursorIds.InvalidDragCursorBB, invalidSellWin, invalidSellWin.CursorWin.Position);
        }

        private void UnregisterDragCursors()
        {
            // Deregister sell cursors
            UIManager.DeRegisterWindowCursor((uint)DragCursorIds.ValidDragCursorBB);
            UIManager.DeRegisterWindowCursor((uint)DragCursorIds.InvalidDragCursorBB);
        }

        /// <summary>
        /// Either cursor may be missing; only those found are refreshed.
        /// </summary>
        private void UpdateDragCursors()
        {
            InventoryItemWin sellValidWindow = UIManager.GetWindowCursor((uint)DragCursorIds.ValidDragCursorBB) as InventoryItemWin;
            if (sellValidWindow != null)
            {
                UpdateDragCursor(sellValidWindow);
            }

            InventoryItemWin sellInvalidWindow = UIManager.GetWindowCursor((uint)DragCursorIds.InvalidDragCursorBB) as InventoryItemWin;
            if (sellInvalidWindow != null)
            {
                UpdateDragCursor(sellInvalidWindow);
            }
        }

        /// <summary>
        /// Shows a single item whose thumbnail is the object being sold.
        /// </summary>
        private void UpdateDragCursor(InventoryItemWin win)
        {
            win.StackItemCount = 1;
            win.Thumbnail = mObjectGuid;
            win.ThumbnailWindow.Visible = true;
        }

        /// <summary>
        /// The accept input is sent only when there is an object. Clearing the guid and hiding the
        /// panel happen in either case, so a second call sends nothing more.
        /// </summary>
        private void CompleteSell()
        {
            if (mObjectGuid != Sims3.SimIFace.ObjectGuid.InvalidObjectGuid)
            {
                Sims3.SimIFace.UserToolUtils.ToolInputGeneric(Sims3.SimIFace.UserToolUtils.ToolInputID.buildbuy_click_AcceptBuySell, 0.0f, 0.0f, 0, 0);
            }
            mObjectGuid = Sims3.SimIFace.ObjectGuid.InvalidObjectGuid;
            ShowSellPanel(false);
        }

        /// <summary>
        /// Unlike CompleteSell, this sends no tool input. It only forgets the object and asks for
        /// the panel to be hidden.
        /// </summary>
        private void CancelSell()
        {
            mObjectGuid = Sims3.SimIFace.ObjectGuid.InvalidObjectGuid;
            ShowSellPanel(false);
        }

        /// <summary>
        /// Shows the large catalog thumbnail only when the image drawable, the object and a valid
        /// thumbnail resource key are all present. The early return skips the hide at the end.
        /// Every other path hides the thumbnail window, so an image from a previous object does not
        /// stay on screen.
        /// </summary>
        private void UpdateThumbnail()
        {
            if (mObjectThumbnailWindow != null && mBuildBuyModel != null)
            {
                ImageDrawable image = mObjectThumbnailWindow.Drawable as ImageDrawable;
                if (image != null && mObjectGuid != Sims3.SimIFace.ObjectGuid.InvalidObjectGuid)
                {
                    Sims3.SimIFace.ThumbnailKey thumbnailKey = mBuildBuyModel.GetObjectThumbnailKey(mObjectGuid, Sims3.SimIFace.ThumbnailSize.Large);
                    if (thumbnailKey.mDescKey != Sims3.SimIFace.ResourceKey.kInvalidResourceKey)
                    {
                        image.Image = UIUtils.GetUIImageFromThumbnailKey(thumbnailKey);
                        mObjectThumbnailWindow.Invalidate();
                        mObjectThumbnailWindow.Visible = true;
                        return;
                    }
                }

                mObjectThumbnailWindow.Visible = false;
            }
        }

        /// <summary>
        /// This default is overwritten by Init's controlIdStart.
        /// </summary>
        private uint mControlIDStart = 0x8FEFF000;
        private IBuildBuyModel mBuildBuyModel;

        private Window mObjectThumbnailWindow;
        private WindowBase mSellWindow;
        private Button mSellButton;
        private Text mTitleText;
        private Text mCostText;
        private Text mInstructionText;
        private Text mCancelText;
        private Text mNoSellText;

        private Sims3.SimIFace.ObjectGuid mObjectGuid;
        /// <summary>
        /// Sale price written by CanSellObjs in SetObject; it is 0 whenever no valid object is set.
        /// </summary>
        private int mCost;

        /// <summary>
        /// The first two values are export ids inside the HudInventoryCursors layout; the last two
        /// are the ids under which the cursors are registered with UIManager.
        /// </summary>
        public enum DragCursorIds : int
        {
            ValidDragCursorWindow = 0x06729D00,
            InvalidDragCursorWindow = 0x06729D01,
            ValidDragCursorBB = 0x06729D02,
            InvalidDragCursorBB = 0x06729D03,
        }

        /// <summary>
        /// Trigger codes compared against UITriggerEventArgs.TriggerCode in OnTriggerDown.
        /// </summary>
        public enum UITrigger : uint
        {
            DeleteKeyTrigger = 0x02440001,
            EscapeKeyTrigger = 0x02440002,
        }

        /// <summary>
        /// Offsets added to mControlIDStart. Base (0) is the panel window itself, which Init looks
        /// up at the start id unchanged.
        /// </summary>
        private enum ControlIDs : uint
        {
            Base = 0x00000000,
            ObjectThumbnail = 0x00000001,
            SellButton = 0x00000002,
            TitleText = 0x00000003,
            MoneyText = 0x00000004,
            InstructionText = 0x00000005,
            CancelText = 0x00000006,
            NoSellText = 0x00000007,
        }
    }
}
