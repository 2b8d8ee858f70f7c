using System;

using Sims3.SimIFace;

namespace Sims3.UI
{
	/// <summary>
	/// A simple tooltip with text that updates itself
	/// regularly
	/// </summary>
	public class LiveUpdateSimpleTextTooltip : SimpleTextTooltip
	{
		#region Delegates
		/// <summary>
		/// Delegate that updates the tooltip text
		/// </summary>
		public delegate string LiveUpdateCallback();
		#endregion

		#region Private vars
		private LiveUpdateCallback mCallback;
		private OneShotFunctionTask mOneShot;
		#endregion

		#region Ctors
		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="callback">Callback that returns updated text</param>
		public LiveUpdateSimpleTextTooltip(LiveUpdateCallback callback) :
			base(callback())
		{
			mCallback = callback;

			// A one-shot task keeps the text updated while the tooltip window stays visible; the
			// constructor has already filled in the first text through callback().
			mOneShot = new OneShotFunctionTask(Update);
			Simulator.AddObject(mOneShot);
		}
		#endregion

		#region Update
		/// <summary>
		/// Check once a second for new text
		/// </summary>
		private const int kUpdateInterval = 30;
		private void Update()
		{			
			// The loop ends, and the task with it, once the tooltip window is gone or hidden.
			while (TooltipWindow != null && TooltipWindow.Visible)
			{
				UpdateTooltipText(mCallback());
				Simulator.Sleep(kUpdateInterval);
			}
		}
		#endregion

		#region Dtor
		/// <summary>
		/// Dtor
		/// </summary>
		/// <param name="fromDtor">whether this is called from the destructor</param>
		protected override void Dispose(bool fromDtor)
		{
			// Destroys the update task so the callback is not run again after the tooltip is
			// disposed.
			if (mOneShot != null)
			{
				Simulator.DestroyObject(mOneShot.ObjectId);
				mOneShot = null;
			}

			base.Dispose(fromDtor);
		}
		#endregion
	}
}
