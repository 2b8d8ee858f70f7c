// Stand-in for the host: a timer in seconds or milliseconds, measured on the real clock.
using System;
using System.Diagnostics;

namespace Sims3.SimIFace
{
	public class StopWatch
	{
		// Unit flags: Milliseconds (and the styles that include it) count milliseconds, every
		// other style counts seconds. The clock flags name the clock the host would use (real
		// time, game time, CPU time); the stand-in measures them all on the real clock.
		[Flags]
		public enum TickStyles : uint
		{
			Seconds = 0x1,
			Milliseconds = 0x2,
			RealSeconds = 0x4,
			Ticks = 0x10,
			TicksIgnoreSpeed = 0x20 | Milliseconds,
			TicksOneScSimMayNotRun = 0x40,
			kTickMilliseconds = 0x80 | Milliseconds,
			Simulation = 0x100,
			ProgramTime = 0x200,
			ProgramTickStyle = 0x400,
			ProgressTicks = 0x800,
			ProgressionTime = 0x1000,
			ProcessCPUTime = 0x2000,
			PlainIntervalDependant = 0x4000,
			Proportional = 0x8000,
			kClock = 0x10000,
			kAccurateTimer = 0x20000
		}

		private TickStyles mStyle;
		private Stopwatch mStopwatch = new Stopwatch();
		private double mOffset;

		private StopWatch(TickStyles style)
		{
			mStyle = style;
		}

		public static StopWatch Create(TickStyles style)
		{
			return new StopWatch(style);
		}

		public void Start()
		{
			mStopwatch.Start();
		}

		public void Stop()
		{
			mStopwatch.Stop();
		}

		public void Reset()
		{
			mStopwatch.Reset();
			mOffset = 0.0;
		}

		public void Restart()
		{
			mOffset = 0.0;
			mStopwatch.Restart();
		}

		public bool IsRunning()
		{
			return mStopwatch.IsRunning;
		}

		public uint GetElapsedTime()
		{
			return (uint)ElapsedInUnits();
		}

		public float GetElapsedTimeFloat()
		{
			return (float)ElapsedInUnits();
		}

		public void SetElapsedTime(uint elapsed)
		{
			bool running = mStopwatch.IsRunning;
			mStopwatch.Reset();
			mOffset = elapsed;
			if (running)
			{
				mStopwatch.Start();
			}
		}

		public void Dispose()
		{
			mStopwatch.Stop();
		}

		private double ElapsedInUnits()
		{
			double seconds = mStopwatch.Elapsed.TotalSeconds;
			if ((mStyle & TickStyles.Milliseconds) != 0)
			{
				return mOffset + seconds * 1000.0;
			}
			return mOffset + seconds;
		}
	}
}
