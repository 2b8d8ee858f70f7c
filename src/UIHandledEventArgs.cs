/*
 * Event arguments whose Handled property reads and writes the inherited mHandled field; Create
 * returns a new instance.
 */
namespace Sims3.UI
{
    public class UIHandledEventArgs : UIEventArgs
    {
        public bool Handled
        {
            get
            {
                return mHandled;
            }
            set
            {
                mHandled = value;
            }
        }
        
        public static UIEventArgs Create()
        {
            return new UIHandledEventArgs();
        }
    }
}
