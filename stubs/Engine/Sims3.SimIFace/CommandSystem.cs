// Stand-in for the host: the console commands; registered handlers are kept by name and a command line runs its handler.
using System;
using System.Collections.Generic;

namespace Sims3.SimIFace
{
	public static class CommandSystem
	{
		private static Dictionary<string, CommandHandler> sCommands = new Dictionary<string, CommandHandler>(StringComparer.OrdinalIgnoreCase);

		public static void RegisterCommand(string name, string description, CommandHandler handler, bool hidden = false)
		{
			sCommands[name] = handler;
		}

		public static void UnregisterCommand(string name)
		{
			sCommands.Remove(name);
		}

		public static void ExecuteCommandString(string commandLine)
		{
			string[] words = commandLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			CommandHandler handler;
			if (words.Length > 0 && sCommands.TryGetValue(words[0], out handler))
			{
				object[] parameters = new object[words.Length - 1];
				Array.Copy(words, 1, parameters, 0, parameters.Length);
				handler(parameters);
			}
		}
	}
}
