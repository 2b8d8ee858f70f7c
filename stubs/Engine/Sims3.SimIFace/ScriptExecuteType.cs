// Stand-in for the host: how the simulator runs a script object.
namespace Sims3.SimIFace
{
	public enum ScriptExecuteType
	{
		Task
	}
}
