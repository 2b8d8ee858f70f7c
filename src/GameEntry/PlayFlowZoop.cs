/*
 * Plays the animation that moves a thumbnail from one screen rectangle to another. The static Zoop
 * queues a PlayFlowZoopTask on the simulator with the layout name, image, rectangles, tag and
 * callback. The instance Zoop places the icon at the start rectangle and triggers its glide and
 * grow effects; TriggerFade runs the fade separately.
 */
using Sims3.SimIFace;

namespace Sims3.UI.GameEntry
{
	internal class PlayFlowZoop : Window
	{
		enum ControlIDs : uint
		{
			Icon = 0xBF001U
		}

		private Window mIcon;

		private GlideEffect mGlide;
		private FadeEffect mFade;
		private GrowEffect mGrow;

		internal static void Load()
		{ }

		internal static void Unload()
		{ }

		/// <summary>
		/// Returns true once the task is queued, whether or not the animation later starts.
		/// </summary>
		internal static bool Zoop(UIImage image, Rect startRect, Rect endRect, object tag, FunctionWithParam finishedCallback)
		{
			UICategory category = UICategory.GameEntry;
			string layout = "PlayFlowHouseholdIconZoop";

			Simulator.AddObject(new PlayFlowZoopTask(category, layout, image, startRect, endRect, tag, finishedCallback));

			return true;
		}

		public PlayFlowZoop(uint winHandle)
			: base(winHandle)
		{ }

		public override void Init()
		{
			base.Init();

			mIcon = GetChildByID((uint)ControlIDs.Icon, true) as Window;
			// The icon's effects are taken by position: glide, fade, then grow. With fewer than
			// three effects, all three stay null.
			if ((mIcon != null) && (mIcon.EffectList.Count >= 3))
			{
				mGlide = mIcon.EffectList[0] as GlideEffect;
				mFade = mIcon.EffectList[1] as FadeEffect;
				mGrow = mIcon.EffectList[2] as GrowEffect;
			}
		}

		public override void Dispose()
		{
			base.Dispose();
		}

		public bool Zoop(UIImage thumb, Rect startRect, Rect endRect)
		{
			if ((thumb != null) && (mIcon != null))
			{
				ImageDrawable image = mIcon.Drawable as ImageDrawable;
				if (image != null)
				{
					image.Image = thumb;

					Visible = true;
					MoveToFront();

					mIcon.Invalidate();
					// startRect is in screen coordinates and is converted to this window's
					// coordinates before it becomes the icon's area.
					mIcon.Area = new Rect(ScreenToWindow(startRect.TopLeft), ScreenToWindow(startRect.BottomRight));
					mIcon.Visible = true;

					// Glide moves by the offset between the top-left corners, and grow changes
					// size by the width and height difference. Going from 64x64 at (10,10) to
					// 128x128 at (100,50) gives offset (90,40) and growth (64,64).
					mGlide.Offset = (endRect.TopLeft - startRect.TopLeft);
					mGlide.TriggerEffect(false);

					mGrow.BoundChangeRect = new Rect(0.0f, 0.0f, (endRect.Width - startRect.Width), (endRect.Height - startRect.Height));
					mGrow.TriggerEffect(false);

					return true;
				}
			}

			return false;
		}

		public void TriggerFade()
		{
			mFade.TriggerEffect(false);
		}

		public uint GlideDuration
		{
			get
			{
				// Multiplies the effect's Duration by 1000 and truncates, so a Duration of 0.5
				// returns 500.
				return (uint)(mGlide.Duration * 1000.0f);
			}
		}

		public uint FadeDuration
		{
			get
			{
				return (uint)(mFade.Duration * 1000.0f);
			}
		}

		public uint GrowDuration
		{
			get
			{
				return (uint)(mGrow.Duration * 1000.0f);
			}
		}
	}
}
