/*
 * Makes a table cell's button request its own removal: each click reports kDeleteThis through
 * FireCellChanged.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class TableKillButtonController : CellController
	{
		private Button mButton;
		public TableKillButtonController(WindowBase window) : base(window)
		{
			mButton = (window as Button);
		}
		/// <summary>
		/// Removing each handler before adding it keeps repeated calls from subscribing twice. The
		/// cell window must be a Button, or mButton is null here.
		/// </summary>
		public override void InitHandlers()
		{
			mButton.Click -= OnClick;
			mButton.Click += OnClick;
			mButton.MouseWheel -= OnMouseWheel;
			mButton.MouseWheel += OnMouseWheel;
		}
		private void OnClick(WindowBase sender, UIButtonClickEventArgs eventArgs)
		{
			FireCellChanged(UpdateFlags.kDeleteThis);
		}
	}
}
