/*
 * Reuses the thumbnail-and-text cell controller unchanged, passing the cell window to its base.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableIconAndTextController : TableThumbAndTextController
	{
		public TableIconAndTextController(WindowBase window) : base(window)
		{
		}
	}
}
