/*
 * Animates an icon moving from a start point to an end point in a HUD layout, as a simulator task,
 * then runs an optional callback with the caller's tag. Simulate advances the state through
 * FadeIn, Zooping, Shrinking and Done. Each step begins once the stopwatch passes mTimeToWait,
 * which is set to the fade or glide duration of the step just started, and the stopwatch restarts
 * at each change. If the active Sim changes, the task is torn down early without running the
 * callback.
 */
using System;
using Sims3.SimIFace;
using Sims3.UI.Controller;
using Sims3.UI.Hud;

namespace Sims3.UI.Hud
{
	public class IconZoopTask : Task
	{
		private StopWatch mStopWatch = StopWatch.Create(StopWatch.TickStyles.Seconds);

		private State mState;

		private Layout mLayout;

		private IconZoop mZoopWindow;

		private FunctionWithParam mFunction;

		protected object mParam;

		private float mTimeToWait;

		public IconZoopTask(UIImage image, UIImage thumb, Vector2 startPt, Vector2 endPt, bool bIsMiniImage, object tag, FunctionWithParam f, bool fadeIn, float glideDuration)
		{
			mFunction = f;
			mParam = tag;
			ResourceKey key = ResourceKey.CreateUILayoutKey("HUDIconZoop", 0u);
			mLayout = UIManager.LoadLayoutAndAddToWindow(key, UICategory.Tooltips);
			if (mLayout != null)
			{
				mStopWatch.Reset();
				mStopWatch.Start();
				mZoopWindow = (mLayout.GetWindowByExportID(1) as IconZoop);
				// If Zoop returns false, no animation plays. The callback runs right away in the
				// constructor, and the state is set to Done, so the first Simulate call disposes
				// the task.
				if (mZoopWindow.Zoop(image, thumb, startPt, endPt, bIsMiniImage, glideDuration))
				{
					if (fadeIn)
					{
						mTimeToWait = mZoopWindow.FadeDuration;
						mZoopWindow.TriggerFade(true, false);
						mState = State.FadeIn;
					}
					else
					{
						// Without a fade-in, the glide starts at once, the FadeIn state is
						// skipped, and the first wait lasts one glide duration.
						mTimeToWait = mZoopWindow.GlideDuration;
						mZoopWindow.TriggerFade(true, true);
						mZoopWindow.TriggerGlide();
						mState = State.Zooping;
					}
					Responder.Instance.HudModel.SimChanged += OnSimChanged;
				}
				else
				{
					mState = State.Done;
					if (mFunction != null)
					{
						mFunction(mParam);
					}
					mTimeToWait = 0f;
				}
			}
		}

		~IconZoopTask()
		{
			Dispose(true);
		}

		public override void Simulate()
		{
			// Example: with a glide duration of 1.5, the Zooping state lasts until more than 1.5
			// seconds have passed. It then switches to Shrinking and waits for one fade duration.
			if (mStopWatch.GetElapsedTimeFloat() > mTimeToWait)
			{
				switch (mState)
				{
					case State.FadeIn:
						{
							mState = State.Zooping;
							mTimeToWait = mZoopWindow.GlideDuration;
							mZoopWindow.TriggerGlide();
							mStopWatch.Reset();
							mStopWatch.Start();
							break;
						}
					case State.Zooping:
						{
							mState = State.Shrinking;
							mTimeToWait = mZoopWindow.FadeDuration;
							mZoopWindow.TriggerFade(false, false);
							mStopWatch.Reset();
							mStopWatch.Start();
							break;
						}
					case State.Shrinking:
						{
							mState = State.Done;
							if (mFunction != null)
							{
								// The callback runs before Dispose, while the layout still exists.
								mFunction(mParam);
							}
							Dispose();
							break;
						}
					case State.Done:
						{
							Dispose();
							break;
						}
				}
			}
		}

		private void OnSimChanged(ObjectGuid objectGuid)
		{
			Dispose();
		}

		public override void Dispose()
		{
			Dispose(false);
			base.Dispose();
		}

		/// <summary>
		/// Shared teardown used by Dispose and the finalizer. It unsubscribes from Sim changes,
		/// hides the window, shuts down the layout and destroys the simulator object. The finalizer
		/// passes true, so SuppressFinalize is skipped on that path.
		/// </summary>
		private void Dispose(bool fromDtor)
		{
			Responder.Instance.HudModel.SimChanged -= OnSimChanged;
			mState = State.Done;
			if (mZoopWindow != null)
			{
				mZoopWindow.Visible = false;
			}
			if (mLayout != null)
			{
				mLayout.Shutdown();
				mLayout.Dispose();
				mLayout = null;
			}
			mZoopWindow = null;
			if (!fromDtor)
			{
				GC.SuppressFinalize(this);
			}
			Simulator.DestroyObject(base.ObjectId);
		}

		private enum State
		{
			FadeIn,
			Zooping,
			Shrinking,
			Done
		}
	}
}
