// Stand-in for the host: switches of the program's command line (-name or -name:value).
using System;

namespace Sims3.SimIFace
{
	public static class CommandLine
	{
		// The program's arguments after its name (a test may give its own).
		public static string[] Args = System.Environment.GetCommandLineArgs()[1..];

		public static string FindSwitch(string name)
		{
			string[] args = Args;
			for (int i = 0; i < args.Length; i++)
			{
				string arg = args[i];
				if (arg.Length < 2 || (arg[0] != '-' && arg[0] != '/'))
				{
					continue;
				}
				int end = arg.IndexOfAny(new char[] { ':', '=' });
				string switchName = (end < 0) ? arg.Substring(1) : arg.Substring(1, end - 1);
				if (string.Equals(switchName, name, StringComparison.OrdinalIgnoreCase))
				{
					return (end < 0) ? string.Empty : arg.Substring(end + 1);
				}
			}
			return null;
		}
	}
}
