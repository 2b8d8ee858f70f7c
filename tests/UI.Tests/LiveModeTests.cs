using System.Linq;
using Sims3.Game;
using Xunit;

namespace Sims3.UI.Tests
{
	// Live mode: the HUD shell, its panels, journals and map tags, as the live state brings them up.
	[Collection("UI")]
	public class LiveModeTests
	{
		public LiveModeTests()
		{
			Host.Boot();
		}

		private static string[] Calls()
		{
			lock (GameStandIn.Calls)
			{
				return GameStandIn.Calls.ToArray();
			}
		}

		private static int Count(string call)
		{
			return Calls().Count(c => c.StartsWith(call));
		}

		// J18: the HUD comes up; the puck's Build button asks the game for build mode, and the time
		// control's buttons set the game speed.
		[Fact]
		public void HudComesUpAndItsPuckAndTimeControlReachTheGame()
		{
			GameStandIn.Set("HudModel.CanEnableBuildBuy", true);
			try
			{
				Host.Enter(Responder.GameSubState.LiveMode, 0);
				string screen = Host.Frames(Host.kFramesPerCommand);
				Assert.Contains("Puck 0x0", screen);
				Assert.Contains("Navigation 0x0", screen);
				int builds = Count("HudModel.TransitionToBuildMode(");
				Host.Execute("click 0x8FEFFA02");
				Assert.Equal(builds + 1, Count("HudModel.TransitionToBuildMode("));
				Host.Execute("click 0x47E97A01");
				Assert.Equal("HudModel.CurrentGameSpeed = Paused", Calls().Last(c => c.StartsWith("HudModel.CurrentGameSpeed =")));
				Host.Execute("click 0x47E97A04");
				Assert.Equal("HudModel.CurrentGameSpeed = Triple", Calls().Last(c => c.StartsWith("HudModel.CurrentGameSpeed =")));
			}
			finally
			{
				GameStandIn.Answers.Remove("HudModel.CanEnableBuildBuy");
				GameStandIn.Answers.Remove("HudModel.CurrentGameSpeed");
				Host.Enter(Responder.GameSubState.None, 0);
				Assert.DoesNotContain("Puck", Host.Frames(Host.kFramesPerCommand));
			}
		}

		// A puck whose game refuses build and buy keeps those buttons off: a click asks nothing.
		[Fact]
		public void PuckWithoutBuildBuyAsksNothing()
		{
			GameStandIn.Set("HudModel.CanEnableBuildBuy", false);
			try
			{
				Host.Enter(Responder.GameSubState.LiveMode, 0);
				Assert.Contains("Button 0x8FEFFA02 \"Build\" [disabled]", Host.Frames(Host.kFramesPerCommand));
				int builds = Count("HudModel.TransitionToBuildMode(");
				Assert.Contains("Nothing took 0x8FEFFA02", Host.Execute("click 0x8FEFFA02"));
				Assert.Equal(builds, Count("HudModel.TransitionToBuildMode("));
			}
			finally
			{
				GameStandIn.Answers.Remove("HudModel.CanEnableBuildBuy");
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
			}
		}
	}
}
