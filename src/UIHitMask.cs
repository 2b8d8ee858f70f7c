/*
 * Wraps a native UI hit mask handle. Equality and hashing use the handle, and disposing or
 * finalizing destroys the native mask once.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    [Persistable(false)]
    public class UIHitMask : IDisposable
    {
        uint mUIHitMaskHandle;

        internal uint UIHitMaskHandle { get { return mUIHitMaskHandle; } }

        public UIHitMask(uint hitmaskHandle)
        {
            mUIHitMaskHandle = hitmaskHandle;
        }

        ~UIHitMask()
        {
            Dispose(true);
        }

        /// <summary>
        /// Two wrappers with the same handle are equal; casting to object makes the null check skip
        /// the overloaded == operator.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            UIHitMask uimh = obj as UIHitMask;
            if (((object)uimh) == null)
            {
                return false;
            }
            return (this.UIHitMaskHandle == uimh.UIHitMaskHandle);
        }

        public override int GetHashCode()
        {
            // The uint handle is cast to int, so handles above int.MaxValue become negative hash
            // codes.
            return (int)this.UIHitMaskHandle;
        }

        public static bool operator== (UIHitMask a, UIHitMask b)
        {
	        if (object.ReferenceEquals (a, b))
	        {
		        return true;
	        }

	        if (((object) a == null) || ((object) b == null))
	        {
		        return false;
	        }
	        return (a.UIHitMaskHandle == b.UIHitMaskHandle);
        }

        public static bool operator!= (UIHitMask a, UIHitMask b)
        {
	        return !(a == b);
        }

        /// <summary>
        /// A handle of 0 marks the mask as destroyed, so a second call does not destroy it again.
        /// Only an explicit Dispose suppresses the finalizer.
        /// </summary>
        private void Dispose(bool fromDtor)
        {
            if (this.mUIHitMaskHandle != 0)
            {
                UIManager.DestroyUIHitMask(this);
                this.mUIHitMaskHandle = 0;
            }

            if (!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            this.Dispose(false);
        }
    }
}
