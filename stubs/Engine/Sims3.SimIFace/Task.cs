// Stand-in for the host: the base of a script object that the simulator runs (see Simulator).
namespace Sims3.SimIFace
{
	public abstract class Task
	{
		public ObjectGuid ObjectId
		{
			get;
			internal set;
		}

		public virtual ScriptExecuteType ExecuteType
		{
			get { return ScriptExecuteType.Task; }
		}

		public virtual void Simulate()
		{
		}

		public virtual void Dispose()
		{
		}

		public void Stop()
		{
			Simulator.DisableScript(ObjectId);
		}
	}
}
