/*
 * Runs a FunctionWithParam once, with a stored argument, as a OneShotFunctionTask, for example
 * after being added to the Simulator. The constructors forward either timing settings or the
 * single-task flag to the base class.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;

namespace Sims3.UI
{
    public class OneShotFunctionWithParams : OneShotFunctionTask
    {
        private FunctionWithParam mFunction;

        protected object mParam;

        public OneShotFunctionWithParams(FunctionWithParam f, object param, StopWatch.TickStyles tickStyle, float timeToWait)
            : base(tickStyle, timeToWait)
        {
            this.mFunction = f;
            this.mParam = param;
        }

        public OneShotFunctionWithParams(FunctionWithParam f, object param)
        {
            this.mFunction = f;
            this.mParam = param;
        }

        public OneShotFunctionWithParams(FunctionWithParam f, object param, bool singleTask)
            : base(singleTask)
        {
            this.mFunction = f;
            this.mParam = param;
        }

        /// <summary>
        /// A null function makes the run a no-op.
        /// </summary>
        protected override void ExecFunction()
        {
            if (mFunction != null)
            {
                mFunction(mParam);
            }
        }

        /// <summary>
        /// Adds the target method and its declaring type to the base description.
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
