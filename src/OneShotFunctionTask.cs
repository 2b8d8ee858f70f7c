/*
 * Runs a delegate once from a simulator task and then destroys the task's simulator object.
 * Without a stopwatch it runs on the first Simulate; with one it runs once the elapsed time
 * reaches mTimeToWait. The zero-wait constructors mark the task as blocking and increment
 * UIManager.TaskCount. Dispose decrements that count once and clears mContinueSimulate, so any
 * later Simulate only destroys the object. The timed constructors leave the count alone and can
 * pause their stopwatch while the UI is modal or the game speed is Paused.
 */
using System;
using Sims3.SimIFace;

namespace Sims3.UI
{
	public class OneShotFunctionTask : Task
	{
		private Function mFunction;
		private float mTimeToWait;
		private StopWatch mStopWatch;
		private bool mPauseOnModal;
		private bool mPauseWithSimulator;
		private bool mContinueSimulate = true;
		bool mBlockingTask = false;
		/// <summary>
		/// Only the zero-wait constructors can set this. While TaskCount exceeds one, Simulate
		/// skips both the call and the destroy, so the task retries on every Simulate until it is
		/// the only counted task.
		/// </summary>
		bool mSingleTask = false; // only run the task if this is the only instance

		// use zero time to wait (runs on the next sim loop)
		public OneShotFunctionTask()
		{
			mTimeToWait = 0;
			mBlockingTask = true;
			++UIManager.TaskCount;
		}

		public OneShotFunctionTask(bool singleTask)
		{
			mTimeToWait = 0;
			mBlockingTask = true;
			mSingleTask = singleTask;
			++UIManager.TaskCount;
		}

		// use zero time to wait (runs on the next sim loop)
		public OneShotFunctionTask(Function f)
		{
			mFunction = f;
			mTimeToWait = 0;
			mBlockingTask = true;
			++UIManager.TaskCount;
		}

		public OneShotFunctionTask(Function f, bool singleTask)
		{
			mFunction = f;
			mTimeToWait = 0;
			mSingleTask = singleTask;
			mBlockingTask = true;
			++UIManager.TaskCount;
		}

		// call on timer
		public OneShotFunctionTask(Function f, StopWatch.TickStyles tickStyle, float timeToWait)
		{
			// The timed constructors do not touch TaskCount or mBlockingTask, so Dispose leaves
			// the count unchanged for them.
			mFunction = f;
			mStopWatch = StopWatch.Create(tickStyle);
			mTimeToWait = timeToWait;

		}

		public OneShotFunctionTask(StopWatch.TickStyles tickStyle, float timeToWait)
		{
			mStopWatch = StopWatch.Create(tickStyle);
			mTimeToWait = timeToWait;
		}

		// call on timer with modal option
		public OneShotFunctionTask(Function f, StopWatch.TickStyles tickStyle, float timeToWait, bool pauseOnModal)
		{
			mFunction = f;
			mStopWatch = StopWatch.Create(tickStyle);
			mTimeToWait = timeToWait;
			mPauseOnModal = pauseOnModal;
		}

		public OneShotFunctionTask(Function f, StopWatch.TickStyles tickStyle, float timeToWait, bool pauseOnModal, bool bPauseWithSimulator)
		{
			mFunction = f;
			mStopWatch = StopWatch.Create(tickStyle);
			mTimeToWait = timeToWait;
			mPauseOnModal = pauseOnModal;
			mPauseWithSimulator = bPauseWithSimulator;
		}

		public override void Simulate()
		{
			if (mContinueSimulate)
			{
				// A null stopwatch means a zero-wait constructor was used, so the function runs on
				// the first Simulate.
				if (mStopWatch == null || mStopWatch.GetElapsedTimeFloat() >= mTimeToWait) // stop watch not used, tick it now || stopwatch says we're ready
				{
					if (!(mSingleTask && (UIManager.TaskCount > 1)))
					{
						try
						{
							ExecFunction();
						}
						catch (ResetException)
						{
							// The finally block still destroys the task after this return; every
							// other exception is swallowed, so in every case the function is
							// attempted once.
							return;
						}
						catch (Exception)
						{
						}
						finally
						{
							Sims3.SimIFace.Simulator.DestroyObject(this.ObjectId);
						}
					}
				}
				else if ((mPauseOnModal && UIManager.IsModal()) || (mPauseWithSimulator && (Responder.Instance.HudModel.CurrentGameSpeed == Sims3.SimIFace.Gameflow.GameSpeed.Paused)))
				{
					// mStopWatch is non-null here because the null case went to the first branch.
					// Time accumulates only while no pause condition holds, and the stopwatch is
					// started on a Simulate where none does.
					if (mStopWatch.IsRunning())
						mStopWatch.Stop();
				}
				else if (!mStopWatch.IsRunning())
					mStopWatch.Start();
			}
			else
			{
				Sims3.SimIFace.Simulator.DestroyObject(this.ObjectId);
			}
		}

		/// <summary>
		/// Only the timed constructors create mStopWatch; a stopwatch that is not running is left
		/// untouched.
		/// </summary>
		public void RestartStopwatch()
		{
			if (mStopWatch.IsRunning())
			{
				mStopWatch.Restart();
			}
		}

		// run user function
		protected virtual void ExecFunction()
		{
			if (mFunction != null)
			{
				mFunction();
			}
		}

		/// <summary>
		/// mBlockingTask guards the decrement, so disposing twice lowers TaskCount only once.
		/// </summary>
		public override void Dispose()
		{
			if (mBlockingTask)
			{
				mBlockingTask = false;
				--UIManager.TaskCount;
			}
			mContinueSimulate = false;
			base.Dispose();
		}

		public override string ToString()
		{
			if (mFunction == null)
				return base.ToString() + ", Function: NULL";

			// Names the delegate's method and declaring type, so a pending task can be traced back
			// to its creator.
			return base.ToString() + ", Function: " + mFunction.Method.ToString() + ", Called from: " + mFunction.Method.DeclaringType.ToString();
		}
	}
}
