/*
 * Wraps drag-and-drop event data over the generic UIEventArgs fields; Create supplies fresh
 * instances.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
    public class UIDragEventArgs : UIEventArgs
    {
        public object Data
        {
            get
            {
                // The payload is read from UIManager's shared drag state on each access, not
                // stored in the event.
                return UIManager.DragData;
            }
        }
        
        public bool Result
        {
            get
            {
                return mResult;
            }
            set
            {
                mResult = value;
            }
        }
        
        public Vector2 MousePosition
        {
            get
            {
                // A new Vector2 is built from the two base float fields on every call.
                return new Vector2(mF1, mF2);
            }
        }
        
        public Modifiers Modifiers
        {
            get
            {
                // Reinterprets the base mArg3 field as the Modifiers value.
                return (Modifiers)mArg3;
            }
        }
        
        public static UIEventArgs Create()
        {
            return new UIDragEventArgs();
        }
    }
}
