/*
 * Wraps a native layout handle so that windows loaded from the layout can be found by export ID
 * and the layout can be shut down. Disposal or finalization destroys the native layout once and
 * then zeroes the handle.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
	[Persistable(false)]
	public class Layout : IDisposable
	{
		private uint mLayoutHandle;

		internal uint LayoutHandle
		{
			get
			{
				return this.mLayoutHandle;
			}
		}

		protected internal Layout(uint layoutHandle)
		{
			this.mLayoutHandle = layoutHandle;
		}

		~Layout()
		{
			this.Dispose(true);
		}

		public WindowBase GetWindowByExportID(int exportID)
		{
			return UIManager.GetWindowByExportID(this, exportID);
		}

		public WindowBase GetWindowByExportID(uint exportID)
		{
			// The unchecked cast turns values above int.MaxValue into negative IDs before the
			// lookup.
			return GetWindowByExportID((int)exportID);
		}

		public void Shutdown()
		{
			UIManager.ShutdownLayout(this);
		}

		public void Dispose()
		{
			this.Dispose(false);
		}

		private void Dispose(bool fromDtor)
		{
			// A zero handle marks the layout as already destroyed, so repeated Dispose calls do
			// nothing.
			if (this.mLayoutHandle != 0U)
			{
				UIManager.DestroyLayout(this);
				this.mLayoutHandle = 0U;
				if (!fromDtor)
				{
					GC.SuppressFinalize(this);
				}
			}
		}
	}
}
