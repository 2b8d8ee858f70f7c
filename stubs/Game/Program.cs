// Stand-in for the host: starts the UI as the game does, then reads typed commands, one a line.
using System;
using Sims3.SimIFace;

namespace Sims3.Game
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Host.Boot();
			// "STATE LOT": the state's lot; "STATE online": the online services answer signed in.
			ulong lot;
			OnlineFeatures.SignedIn = args.Length > 1 && args[1] == "online";
			Console.Write(args.Length > 0 ? Host.Execute("state " + args[0] + (args.Length > 1 && ulong.TryParse(args[1], out lot) ? " " + lot : "")) : Host.ShowMainMenu());
			string line;
			while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
				{
					break;
				}
				try
				{
					Console.Write(Host.Execute(line));
				}
				catch (Exception e)
				{
					Console.WriteLine("Error: " + (e.InnerException ?? e).Message);
				}
			}
			Console.WriteLine(Host.QuitRequested ? "The game quit." : "Bye.");
			return 0;
		}
	}
}
