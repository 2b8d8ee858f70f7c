/*
 * Pairs a task description with whether the task is complete.
 */
using System.Runtime.CompilerServices;

namespace Sims3.UI.Hud
{
	public struct TaskInfo
	{
		public string TaskDescription;

		public bool IsComplete;

		public TaskInfo(string taskDescription, bool isComplete)
		{
			TaskDescription = taskDescription;
			IsComplete = isComplete;
		}
	}
}
