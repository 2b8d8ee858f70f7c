/*
 * Runs one mouse drag from an origin window as a Task whose Simulate method moves the drag forward
 * each time it runs. StartDrag captures the mouse to the main window, hooks its button events and
 * sets the valid cursor. OnCapturedMouseButtonEvent only records left-button events. Simulate
 * turns those events into continue, drop or cancel decisions, fires the numbered drag events
 * 84968192U to 84968195U on the window under the cursor, and swaps between the valid and invalid
 * cursor as mbDragResult changes. EndDrag removes the capture and hooks, fires a final event on
 * the origin with the result, and destroys the task.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    internal class DragDrop : Task
    {
        /// <summary>
        /// Set by StartDrag and cleared by EndDrag. Simulate does nothing while it is false, so a
        /// task that was never started stays idle.
        /// </summary>
        private bool mbDragging;
        private WindowBase mOrigWin;
        private WindowBase mCurrWin;
        private object mData;
        /// <summary>
        /// Starts at (-1, -1), so unless the cursor really sits there, the first Simulate counts as
        /// a move and records the actual position.
        /// </summary>
        private Vector2 mCurrCursorPosition = new Vector2(-1f, -1f);
        /// <summary>
        /// Passed by ref into the drag events, so window handlers can set it. True selects the
        /// valid cursor and turns a finishing button event into Drop; false turns it into Cancel.
        /// </summary>
        private bool mbDragResult;
        /// <summary>
        /// The last left-button event, kept until Simulate consumes it. EndDrag reads its modifiers
        /// and falls back to none when it is null.
        /// </summary>
        private UIMouseEventArgs mLastMouseButtonEventArgs;
        private bool mbMouseKeyChanged;
        private uint mValidCursorID;
        private uint mInvalidCursorID;
        /// <summary>
        /// Zero until the first Simulate, so the first tick compares unequal to any nonzero cursor
        /// ID and reapplies the override.
        /// </summary>
        private uint mCurrentCursorID;
        /// <summary>
        /// True means the drag finishes on a button event of Type 7, false means it finishes on
        /// Type 6; see Simulate.
        /// </summary>
        private bool mbDragRelease = true;
        /// <summary>
        /// Set by ForceEndDrag. The teardown itself waits for the next Simulate.
        /// </summary>
        private bool mbEndDragEarly;

        internal bool DragResult
        {
            set
            {
                this.mbDragResult = value;
            }
            get
            {
                return this.mbDragResult;
            }
        }

        internal object DragData
        {
            get
            {
                return this.mData;
            }
        }

        internal DragDrop(WindowBase origWin, object data)
        {
            this.mOrigWin = origWin;
            this.mData = data;
        }

        /// <summary>
        /// Must be called after construction for the drag to run. Both hooks use the same method,
        /// so both button directions land in OnCapturedMouseButtonEvent. Capture goes to the same
        /// main window whose events are hooked.
        /// </summary>
        internal void StartDrag(uint validCursorID, uint invalidCursorID, bool dragRelease)
        {
            this.mValidCursorID = validCursorID;
            this.mInvalidCursorID = invalidCursorID;
            UIManager.GetMainWindow().MouseDown += new UIEventHandler<UIMouseEventArgs>(this.OnCapturedMouseButtonEvent);
            UIManager.GetMainWindow().MouseUp += new UIEventHandler<UIMouseEventArgs>(this.OnCapturedMouseButtonEvent);
            UIManager.SetCaptureTarget(InputContext.kICMouse, UIManager.GetMainWindow(), true);
            UIManager.SetOverrideCursor(this.mValidCursorID);
            this.mbDragging = true;
            this.mbDragRelease = dragRelease;
        }

        /// <summary>
        /// Ends the drag only when asked by the window that started it; a call from any other
        /// window is ignored.
        /// </summary>
        internal void ForceEndDrag(WindowBase origWin)
        {
            if (this.mOrigWin == origWin)
            {
                this.mbEndDragEarly = true;
            }
        }

        internal void ForceEndDrag()
        {
            this.mbEndDragEarly = true;
        }

        /// <summary>
        /// Order matters. Capture and handlers go first so no further button events are recorded,
        /// then the cursor is reset. Event 84968196U then gives the origin the final mbDragResult
        /// in its own coordinates, between PreShutdownDragDrop and ShutdownDragDrop. Last, the task
        /// destroys itself.
        /// </summary>
        private void EndDrag()
        {
            this.mbDragging = false;
            UIManager.ReleaseCapture(InputContext.kICMouse, UIManager.GetMainWindow());
            // Removing a fresh delegate works because C# delegate equality compares target and
            // method, so it matches the one added in StartDrag.
            UIManager.GetMainWindow().MouseDown -= new UIEventHandler<UIMouseEventArgs>(this.OnCapturedMouseButtonEvent);
            UIManager.GetMainWindow().MouseUp -= new UIEventHandler<UIMouseEventArgs>(this.OnCapturedMouseButtonEvent);
            Vector2 position = this.mOrigWin.ScreenToWindow(this.mCurrCursorPosition);
            UIManager.PreShutdownDragDrop();
            UIManager.SetOverrideCursor(0U);
            this.mOrigWin.FireDragEvent(84968196U, position, ref this.mbDragResult, this.mLastMouseButtonEventArgs != null ? this.mLastMouseButtonEventArgs.Modifiers : Modifiers.kModifierMaskNone);
            UIManager.ShutdownDragDrop();
            Simulator.DestroyObject(this.ObjectId);
        }

        /// <summary>
        /// Other buttons are ignored and left unhandled. A left event is only recorded here and is
        /// acted on in Simulate.
        /// </summary>
        private void OnCapturedMouseButtonEvent(WindowBase sender, UIMouseEventArgs eventArgs)
        {
            if (eventArgs.MouseKey != MouseKeys.kMouseLeft)
                return;
            this.mbMouseKeyChanged = true;
            this.mLastMouseButtonEventArgs = eventArgs;
            eventArgs.Handled = true;
        }

        public override void Simulate()
        {
            if (!this.mbDragging)
                return;
            if (this.mbEndDragEarly)
            {
                this.mbDragResult = false;
                this.EndDrag();
            }
            else
            {
                bool cursorMoved = false;
                bool leaveResult = false;
                Vector2 cursorPosition = UIManager.GetCursorPosition();
                // Snapshot taken before the field is cleared below, so the later FireDragEvent
                // calls in this tick still get this event's modifiers.
                UIMouseEventArgs mouseEventArgs = this.mLastMouseButtonEventArgs;
                if (cursorPosition != this.mCurrCursorPosition)
                {
                    this.mCurrCursorPosition = cursorPosition;
                    cursorMoved = true;
                }
                if (this.mbMouseKeyChanged)
                {
                    this.mbMouseKeyChanged = false;
                    DragAction action = DragAction.Continue;
                    // Only the finishing button type changes the action. With mbDragRelease true a
                    // Type 7 event, otherwise a Type 6 event, becomes Drop if DragResult is true
                    // and Cancel if not. Any other event keeps Continue. Example: mbDragRelease
                    // false, Type 6 and DragResult false give Cancel.
                    if (this.mbDragRelease && this.mLastMouseButtonEventArgs.Type == 7U || !this.mbDragRelease && this.mLastMouseButtonEventArgs.Type == 6U)
                        action = this.DragResult ? DragAction.Drop : DragAction.Cancel;
                    // The origin receives the action by ref and may replace it before it is
                    // applied.
                    if (this.mOrigWin != null)
                        this.mOrigWin.FireDragQueryContinueEvent(ref action, this.mCurrWin, this.mLastMouseButtonEventArgs.MouseKey, this.mLastMouseButtonEventArgs.Modifiers, this.mLastMouseButtonEventArgs.Type == 6U);
                    // With no window under the cursor, a Drop or Cancel is not applied: the event
                    // is discarded and the drag goes on.
                    if (this.mCurrWin != null)
                    {
                        // A Drop the target has not accepted is treated like Cancel. The target
                        // gets 84968193U with a throwaway result, and the origin's final event
                        // carries false.
                        if (action == DragAction.Cancel || action == DragAction.Drop && !this.DragResult)
                        {
                            Vector2 position = this.mCurrWin.ScreenToWindow(this.mCurrCursorPosition);
                            this.mbDragResult = false;
                            this.mCurrWin.FireDragEvent(84968193U, position, ref leaveResult, mouseEventArgs != null ? mouseEventArgs.Modifiers : Modifiers.kModifierMaskNone);
                            this.EndDrag();
                            this.mLastMouseButtonEventArgs = (UIMouseEventArgs)null;
                            return;
                        }
                        if (action == DragAction.Drop && this.DragResult)
                        {
                            Vector2 position = this.mCurrWin.ScreenToWindow(this.mCurrCursorPosition);
                            // Capture is released while the target handles 84968195U and taken
                            // back before EndDrag, which releases it once more. The target's
                            // handler can still change mbDragResult, and the origin then receives
                            // that value.
                            UIManager.ReleaseCapture(InputContext.kICMouse, UIManager.GetMainWindow());
                            this.mCurrWin.FireDragEvent(84968195U, position, ref this.mbDragResult, mouseEventArgs != null ? mouseEventArgs.Modifiers : Modifiers.kModifierMaskNone);
                            UIManager.SetCaptureTarget(InputContext.kICMouse, UIManager.GetMainWindow(), true);
                            this.EndDrag();
                            this.mLastMouseButtonEventArgs = (UIMouseEventArgs)null;
                            return;
                        }
                    }
                    this.mLastMouseButtonEventArgs = (UIMouseEventArgs)null;
                }
                WindowBase windowUnderCursor = UIManager.GetWindowFromPoint(this.mCurrCursorPosition);
                // When the window changes, the old one gets 84968193U and the result resets to
                // false, so acceptance never carries over. The new window gets 84968192U and then
                // 84968194U, and each can set the result.
                if (windowUnderCursor != this.mCurrWin)
                {
                    if (this.mCurrWin != null)
                    {
                        Vector2 position = this.mCurrWin.ScreenToWindow(this.mCurrCursorPosition);
                        this.mCurrWin.FireDragEvent(84968193U, position, ref leaveResult, mouseEventArgs != null ? mouseEventArgs.Modifiers : Modifiers.kModifierMaskNone);
                        this.mbDragResult = false;
                    }
                    this.mCurrWin = windowUnderCursor;
                    if (this.mCurrWin != null)
                    {
                        Vector2 position = this.mCurrWin.ScreenToWindow(this.mCurrCursorPosition);
                        this.mCurrWin.FireDragEvent(84968192U, position, ref this.mbDragResult, mouseEventArgs != null ? mouseEventArgs.Modifiers : Modifiers.kModifierMaskNone);
                        this.mCurrWin.FireDragEvent(84968194U, position, ref this.mbDragResult, mouseEventArgs != null ? mouseEventArgs.Modifiers : Modifiers.kModifierMaskNone);
                    }
                }
                // If the window changed and the cursor also moved this tick, the new window
                // receives 84968194U a second time here.
                if (this.mCurrWin != null && cursorMoved)
                {
                    Vector2 position = this.mCurrWin.ScreenToWindow(this.mCurrCursorPosition);
                    this.mCurrWin.FireDragEvent(84968194U, position, ref this.mbDragResult, mouseEventArgs != null ? mouseEventArgs.Modifiers : Modifiers.kModifierMaskNone);
                }
                // The override cursor is reset only when the choice changes.
                uint cursorId = this.mbDragResult ? this.mValidCursorID : this.mInvalidCursorID;
                if ((int)this.mCurrentCursorID == (int)cursorId)
                    return;
                this.mCurrentCursorID = cursorId;
                UIManager.SetOverrideCursor(this.mCurrentCursorID);
            }
        }
    }
}
