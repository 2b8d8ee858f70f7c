/*
 * Calls a stored function once after a delay measured in simulator ticks, as a scheduled task. The
 * first Simulate records the start tick, and each later call compares the elapsed ticks with the
 * wait. Once the wait is reached, it calls the function and destroys its own simulator object.
 * Dispose disables the script before the base dispose.
 */
using Sims3.SimIFace;
using Sims3.UI;

namespace Sims3.UI
{
    /// <summary>
    /// Task object meant to be added to the simulator, which then calls Simulate repeatedly until
    /// the function has run.
    /// </summary>
    public class OneShotFunctionThreaded : Task
    {
        protected Function mFunction;

        protected float mTicksToWait;

        /// <summary>
        /// -1 means Simulate has not run yet, so the start tick is still unknown.
        /// </summary>
        protected float mStartTicks = -1;

        public OneShotFunctionThreaded()
        {
            mTicksToWait = 0;
        }

        public OneShotFunctionThreaded(Function f)
        {
            mFunction = f;
            mTicksToWait = 0;
        }

        public OneShotFunctionThreaded(Function f, float secondsToWait)
        {
            mFunction = f;
            // Converts seconds to ticks: 2 seconds gives 2 × 29.999998, about 60 ticks.
            mTicksToWait = secondsToWait * 29.999998f;
        }

        public override Sims3.SimIFace.ScriptExecuteType ExecuteType
        {
            get { return ScriptExecuteType.Task; }
        }

        public override void Simulate()
        {
            if (mStartTicks == -1)
            {
                mStartTicks = Simulator.TicksElapsed();
            }
            // With no wait, the function runs on the first Simulate call.
            if (Simulator.TicksElapsed() - mStartTicks >= mTicksToWait)
            {
                mFunction();
                Simulator.DestroyObject(base.ObjectId);
            }
        }

        public override void Dispose()
        {
            Simulator.DisableScript(base.ObjectId);
            base.Dispose();
        }

        /// <summary>
        /// Names the target method and its declaring type, or NULL when no function is set.
        /// </summary>
        public override string ToString()
        {
            if (mFunction == null)
            {
                return base.ToString() + ", Function: NULL";
            }
            else
            {
                return base.ToString() + ", Function: " + mFunction.Method.ToString() + ", Called from: " + mFunction.Method.DeclaringType.ToString();
            }
        }
    }
}
