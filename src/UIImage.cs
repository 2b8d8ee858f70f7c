/*
 * Wraps a UI image handle: equality and hashing compare the handle, and disposal or finalization
 * has UIManager destroy it once.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
    [Sims3.SimIFace.Persistable(false)]
    public class UIImage : IDisposable
    {
        private uint mUIImageHandle;

        internal uint UIImageHandle
        {
            get { return mUIImageHandle; }
        }

        public UIImage(uint imageHandle)
        {
            mUIImageHandle = imageHandle;
        }

        ~UIImage()
        {
            Dispose(true);
        }

        /// <summary>
        /// Two wrappers are equal when they hold the same handle, even if they are different
        /// objects.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null) { return false; }

            UIImage image = obj as UIImage;
            if (image == null) { return false; }

            return this.UIImageHandle == image.UIImageHandle;
        }

        public override int GetHashCode()
        {
            return (int)this.UIImageHandle;
        }

        public static bool operator ==(UIImage a, UIImage b)
        {
            if (object.ReferenceEquals(a, b)) { return true; }
            // The casts to object avoid calling this operator recursively during the null checks.
            if ((object)a == null || (object)b == null) { return false; }
            return (a.UIImageHandle == b.UIImageHandle);
        }

        public static bool operator !=(UIImage a, UIImage b)
        {
            return !(a == b);
        }

        private void Dispose(bool fromDtor)
        {
            // Zeroing the handle after destroying it makes a second Dispose or the later finalizer
            // do nothing.
            if (mUIImageHandle != 0)
            {
                UIManager.DestroyUIImage(this);
                mUIImageHandle = 0;
            }

            // Only an explicit Dispose suppresses the finalizer; the finalizer path passes true.
            if (!fromDtor)
            {
                GC.SuppressFinalize(this);
            }
        }

        public void Dispose()
        {
            Dispose(false);
        }
    }
}
