/*
 * Shows up to eight visitors as buttons, drawn from a candidate set that callers add to, remove
 * from or replace. After each change, OnCandidatesUpdated keeps the surviving visitors in order
 * and packs them into the first slots. It then fills the remaining slots from new candidates,
 * moves mood-flavor subscriptions with them and redraws only the slots that changed. Init
 * publishes the instance through the static Instance field, and Dispose clears it.
 */
using System;
using System.Collections.Generic;
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
	public class VisitorSkewer : Window
	{
		private const int kMaxSkewerVisitors = 8;

		public static VisitorSkewer Instance = null;

		private Button[] mSkewerButtons = new Button[8];

		private IVisitor[] mVisitors = new IVisitor[8];

		private Dictionary<IVisitor, bool> mCandidates = new Dictionary<IVisitor, bool>();

		public VisitorSkewer(uint winHandle) : base(winHandle)
		{
			// The window starts hidden; nothing here makes it visible.
			base.Visible = false;
		}

		public override void Init()
		{
			// Button IDs run consecutively from kSim1Button. A missing button stops Init with an
			// exception before Instance is set.
			for (uint i = 0U; i < this.mSkewerButtons.Length; i++)
			{
				this.mSkewerButtons[i] = this.GetChildByID(94084608U + i, true) as Button;
				if (this.mSkewerButtons[i] == null)
				{
					throw new NullReferenceException("Error hooking up sim to skewer UI");
				}
				this.mSkewerButtons[i].MouseDown += this.OnSkewerButtonMouseDown;
				this.mSkewerButtons[i].MouseUp += this.OnSkewerButtonMouseUp;
			}
			VisitorSkewer.Instance = this;
		}

		public override void Dispose()
		{
			VisitorSkewer.Instance = null;
			base.Dispose();
		}

		private void OnSkewerButtonMouseDown(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			// The subtraction is unsigned, so an ID below the base wraps to a large value and
			// fails the bound check. The event is marked handled in every case.
			uint index = sender.ID - 94084608U;
			if (index < kMaxSkewerVisitors && this.mVisitors[index] != null)
			{
				IVisitor visitor = this.mVisitors[index];
				// Right clicks act on press, while left clicks act on release in the handler
				// below.
				if (eventArgs.MouseKey == MouseKeys.kMouseRight)
				{
					visitor.OnRightClick(eventArgs);
				}
			}
			eventArgs.Handled = true;
		}

		private void OnSkewerButtonMouseUp(WindowBase sender, UIMouseEventArgs eventArgs)
		{
			uint index = sender.ID - 94084608U;
			if (index < kMaxSkewerVisitors && this.mVisitors[index] != null)
			{
				IVisitor visitor = this.mVisitors[index];
				if (eventArgs.MouseKey == MouseKeys.kMouseLeft)
				{
					visitor.OnLeftClick(eventArgs);
				}
			}
			eventArgs.Handled = true;
		}

		public void AddVisitor(IVisitor visitor)
		{
			// Adding the same visitor twice is ignored.
			if (!this.mCandidates.ContainsKey(visitor))
			{
				this.mCandidates.Add(visitor, true);
				this.OnCandidatesUpdated();
			}
		}

		public void RemoveVisitor(IVisitor visitor)
		{
			if (this.mCandidates.Remove(visitor))
			{
				this.OnCandidatesUpdated();
			}
		}

		/// <summary>
		/// A duplicate or null visitor makes Dictionary.Add throw after the clear, and the slots
		/// are left unchanged.
		/// </summary>
		public void SetVisitors(IEnumerable<IVisitor> visitors)
		{
			this.mCandidates.Clear();
			foreach (IVisitor visitor in visitors)
			{
				this.mCandidates.Add(visitor, true);
			}
			this.OnCandidatesUpdated();
		}

		public void ClearAllVisitors()
		{
			this.mCandidates.Clear();
			this.OnCandidatesUpdated();
		}

		private void OnCandidatesUpdated()
		{
			Dictionary<IVisitor, bool> removedVisitors = new Dictionary<IVisitor, bool>();
			Dictionary<IVisitor, bool> addedVisitors = new Dictionary<IVisitor, bool>();
			Dictionary<IVisitor, bool> pendingVisitors = new Dictionary<IVisitor, bool>();
			foreach (IVisitor candidate in this.mCandidates.Keys)
			{
				pendingVisitors.Add(candidate, true);
			}
			IVisitor[] oldVisitors = this.mVisitors;
			// Example: slots [A, B, C] with candidates {A, C, D} become [A, C, D]. A stays, B is
			// dropped, C moves up and D fills slot 2, so only slots 1 and 2 are redrawn.
			this.mVisitors = new IVisitor[kMaxSkewerVisitors];
			int count = 0;
			for (int i = 0; i < kMaxSkewerVisitors; i++)
			{
				IVisitor visitor = oldVisitors[i];
				if (visitor != null)
				{
					if (pendingVisitors.ContainsKey(visitor))
					{
						this.mVisitors[count] = visitor;
						pendingVisitors.Remove(visitor);
						count++;
					}
					else
					{
						removedVisitors.Add(visitor, true);
					}
				}
			}
			// A fresh enumerator is taken on each pass because removing a key invalidates the old
			// one. Candidates beyond eight wait, unsubscribed, until a slot frees, and which new
			// candidates get in follows dictionary order.
			while (count < kMaxSkewerVisitors)
			{
				IEnumerator<IVisitor> enumerator = pendingVisitors.Keys.GetEnumerator();
				if (!enumerator.MoveNext())
				{
					break;
				}
				IVisitor visitor = enumerator.Current;
				pendingVisitors.Remove(visitor);
				addedVisitors.Add(visitor, true);
				this.mVisitors[count] = visitor;
				count++;
			}
			// Visitors that only moved to another slot keep their existing subscription.
			foreach (IVisitor visitor in removedVisitors.Keys)
			{
				visitor.OnMoodFlavorUpdated -= this.OnMoodFlavorUpdated;
			}
			foreach (IVisitor visitor in addedVisitors.Keys)
			{
				visitor.OnMoodFlavorUpdated += this.OnMoodFlavorUpdated;
			}
			for (int i = 0; i < kMaxSkewerVisitors; i++)
			{
				IVisitor oldVisitor = oldVisitors[i];
				IVisitor newVisitor = this.mVisitors[i];
				if (oldVisitor != newVisitor)
				{
					this.UpdateButton(this.mSkewerButtons[i], newVisitor);
				}
			}
		}

		private void UpdateButton(Button skewerButton, IVisitor visitor)
		{
			if (visitor != null)
			{
				skewerButton.TooltipText = visitor.Name;
				// The portrait comes from the child with ID 1 and shows the visitor's current mood
				// flavor at medium size.
				ImageDrawable imageDrawable = (skewerButton.GetChildByID(1U, false) as Window).Drawable as ImageDrawable;
				if (imageDrawable != null)
				{
					int moodFlavorIndex = visitor.CurrentMoodFlavorIndex();
					ThumbnailKey thumbnailKey = new ThumbnailKey(visitor.ObjectId, moodFlavorIndex, ThumbnailSize.Medium);
					imageDrawable.Image = UIManager.GetThumbnailImage(thumbnailKey);
				}
				skewerButton.Visible = true;
				skewerButton.Invalidate();
				return;
			}
			skewerButton.Visible = false;
		}

		/// <summary>
		/// Redraws the one slot that holds this visitor, matched by reference.
		/// </summary>
		private void OnMoodFlavorUpdated(IVisitor visitor)
		{
			for (int i = 0; i < kMaxSkewerVisitors; i++)
			{
				if (this.mVisitors[i] == visitor)
				{
					this.UpdateButton(this.mSkewerButtons[i], visitor);
					return;
				}
			}
		}

		private new enum ControlIDs : int
		{
			kSim1Button = 94084608,
			kSim2Button,
			kSim3Button,
			kSim4Button,
			kSim5Button,
			kSim6Button,
			kSim7Button,
			kSim8Button
		}
	}
}
