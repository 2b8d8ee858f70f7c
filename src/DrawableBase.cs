/*
 * Wraps a native UI drawable identified by a uint handle, giving wrappers handle-based equality
 * and destroying the drawable through UIManager.DestroyDrawable on Dispose or finalization.
 * Subclasses such as ImageDrawable read and write drawable properties through the same handle.
 */
using System;

namespace Sims3.UI
{
	public abstract class DrawableBase : IDisposable
	{
		internal uint DrawableHandle
		{
			get
			{
				return this.mDrawableHandle;
			}
		}

		public DrawableBase(uint DrawableHandle)
		{
			this.mDrawableHandle = DrawableHandle;
		}

		~DrawableBase()
		{
			this.Dispose(true);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			DrawableBase drawableBase = obj as DrawableBase;
			// Two wrappers are equal when their handles match, so separate objects around the same
			// native drawable compare equal.
			return ((object)drawableBase != null) && (this.DrawableHandle == drawableBase.DrawableHandle);
		}

		public override int GetHashCode()
		{
			// Handles above int.MaxValue wrap to negative hash codes, which still keeps equal
			// handles hashing alike.
			return (int)this.DrawableHandle;
		}

		public static bool operator ==(DrawableBase a, DrawableBase b)
		{
			if (object.ReferenceEquals(a, b))
			{
				return true;
			}
			if ((object)a == null || (object)b == null)
			{
				return false;
			}
			return a.DrawableHandle == b.DrawableHandle;
		}

		public static bool operator !=(DrawableBase a, DrawableBase b)
		{
			return !(a == b);
		}

		private void Dispose(bool fromDtor)
		{
			// Zeroing the handle after destruction makes a second Dispose, or the finalizer after
			// an explicit Dispose, do nothing.
			if (this.mDrawableHandle != 0U)
			{
				UIManager.DestroyDrawable(this);
				this.mDrawableHandle = 0U;
			}
			// An explicit Dispose suppresses the finalizer because the native drawable is already
			// gone.
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
		}

		public virtual void Dispose()
		{
			this.Dispose(false);
		}

		protected uint mDrawableHandle;

		public enum ControlStates
		{
			kNormal,
			kDisabled,
			kHighlighted,
			kActive,
			kCheckedNormal,
			kCheckedDisabled,
			kCheckedHighlighted,
			kCheckedActive
		}
	}
}
