using System.Linq;
using System.Text.RegularExpressions;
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
				Assert.Equal("HudModel.CurrentGameSpeed = Paused", Calls().Last(c => c.StartsWith("HudModel.CurrentGameSpeed = ")));
				Host.Execute("click 0x47E97A04");
				Assert.Equal("HudModel.CurrentGameSpeed = Triple", Calls().Last(c => c.StartsWith("HudModel.CurrentGameSpeed = ")));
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
		// J18: a household of two in the skewer: pressing the second selects it; an interaction queue
		// of two: releasing the second cancels it.
		[Fact]
		public void SkewerSelectsTheSimAndTheQueueCancelsTheInteractionClicked()
		{
			string[] answers = { "HudModel.GetHouseholdHumanSims", "HudModel.SelectSim", "HudModel.GetInteractionList", "HudModel.IsInteractionCancellableByPlayer" };
			GameStandIn.Set("HudModel.GetHouseholdHumanSims", "2");
			GameStandIn.Set("HudModel.GetHouseholdHumanSims.1.mGuid", "11");
			GameStandIn.Set("HudModel.GetHouseholdHumanSims.2.mGuid", "12");
			GameStandIn.Set("HudModel.SelectSim", true);
			GameStandIn.Set("HudModel.GetInteractionList", "2");
			GameStandIn.Set("HudModel.GetInteractionList.1.Id", "101");
			GameStandIn.Set("HudModel.GetInteractionList.1.GroupId", "1");
			GameStandIn.Set("HudModel.GetInteractionList.2.Id", "102");
			GameStandIn.Set("HudModel.GetInteractionList.2.GroupId", "2");
			GameStandIn.Set("HudModel.IsInteractionCancellableByPlayer", true);
			try
			{
				Host.Enter(Responder.GameSubState.LiveMode, 0);
				Host.Frames(Host.kFramesPerCommand);
				Host.Execute("mouse 0xF6FDA502/3 down");
				Assert.Equal("HudModel.SelectSim(000000000000000C) => True", Calls().Last(c => c.StartsWith("HudModel.SelectSim(")));
				Host.Execute("mouse 0x04F67D00 up 150 30");
				Assert.Equal("HudModel.CancelInteraction(102)", Calls().Last(c => c.StartsWith("HudModel.CancelInteraction(")));
			}
			finally
			{
				foreach (string answer in answers)
				{
					foreach (string key in GameStandIn.Answers.Keys.Where(k => k == answer || k.StartsWith(answer + ".")).ToList())
					{
						GameStandIn.Answers.Remove(key);
					}
				}
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
			}
		}

		// J18: the pie menu shows the two items of the tree it is given, and picking the second tells
		// the game which.
		[Fact]
		public void PieMenuShowsItsItemsAndReportsThePick()
		{
			GameStandIn.Set("Tree.mRoot.mChildren", "2");
			GameStandIn.Set("Tree.mRoot.mChildren.1.mName", "Eat");
			GameStandIn.Set("Tree.mRoot.mChildren.2.mName", "Sleep");
			try
			{
				Host.Enter(Responder.GameSubState.LiveMode, 0);
				Host.Frames(Host.kFramesPerCommand);
				string screen = Host.Execute("call Sims3.UI.Hud.PieMenu.Show Tree Tree.Position");
				Assert.Matches("Window 0x8ED0D610\n *Text 0x1 \"Eat\"", screen);
				Assert.Matches("Window 0x8ED0D616\n *Text 0x1 \"Sleep\"", screen);
				screen = Host.Execute("mouse 0x8ED0D616 up");
				Assert.Contains("PieMenu.MenuItemSelected => Sleep", screen);
				Assert.DoesNotContain("\"Eat\"", screen);
			}
			finally
			{
				GameStandIn.Answers.Remove("Tree.mRoot.mChildren");
				GameStandIn.Answers.Remove("Tree.mRoot.mChildren.1.mName");
				GameStandIn.Answers.Remove("Tree.mRoot.mChildren.2.mName");
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
			}
		}
		// J18: the clock speed strip comes up, shows itself for the model it is given, and its
		// buttons set that model's speed.
		[Fact]
		public void ClockSpeedStripSetsTheSpeedOfItsModel()
		{
			Assert.Contains("SimClockSpeedUi.Load => True", Host.Execute("call Sims3.UI.SimClockSpeedUi.Load"));
			try
			{
				string screen = Host.Execute("call Sims3.UI.SimClockSpeedUi.Show ClockSpeedModel");
				Assert.Contains("SimClockSpeedUi.Show => True", screen);
				Assert.Contains("Button 0x2 \"Normal\" [selected]", screen);
				Host.Execute("click 0x372D503/4");
				Assert.Equal("ClockSpeedModel.CurrentGameSpeed = Triple", Calls().Last(c => c.StartsWith("ClockSpeedModel.CurrentGameSpeed = ")));
			}
			finally
			{
				Assert.DoesNotContain("SimClockSpeedUi 0x0", Host.Execute("call Sims3.UI.SimClockSpeedUi.Unload"));
			}
		}
		// J25: two map tags come up through the model's event, each in the map tag layer; a right
		// click on the rabbit hole's tag focuses the camera on it, on the sim's on its position; a
		// tag removed through the model goes.
		[Fact]
		public void MapTagsComeAndGoAndFocusTheCamera()
		{
			string[] answers = { "MapTagsModel.GetAdditionalRabbitHoleIconKeys", "Sim.TagType", "Sim.AlwaysShow", "Sim.IsActive", "Sim.ObjectGuid", "Hole.TagType", "Hole.AlwaysShow", "Hole.IsActive", "Hole.ObjectGuid" };
			string[] values = { "null", "NPCSim", "true", "true", "21", "RabbitHole", "true", "true", "31" };
			for (int i = 0; i < answers.Length; i++)
			{
				GameStandIn.Set(answers[i], values[i]);
			}
			try
			{
				Host.Enter(Responder.GameSubState.LiveMode, 0);
				Host.Frames(Host.kFramesPerCommand);
				Host.Execute("raise MapTagsModel.MapTagAdded Sim");
				string screen = Host.Execute("raise MapTagsModel.MapTagAdded Hole");
				Assert.Equal(2, Regex.Matches(screen, "MapTagWin 0x0").Count);
				Host.Execute("mouse 0x10 rightup");
				Assert.Equal("CameraModel.FocusOnRabbithole(000000000000001F)", Calls().Last(c => c.StartsWith("CameraModel.Focus")));
				screen = Host.Execute("raise MapTagsModel.MapTagRemoved Hole");
				Assert.Single(Regex.Matches(screen, "MapTagWin 0x0"));
				Host.Execute("mouse 0x10 rightup");
				Assert.StartsWith("CameraModel.FocusOnGivenPosition(", Calls().Last(c => c.StartsWith("CameraModel.Focus")));
				// A left click asks the tag alone, and moves no camera.
				int focuses = Count("CameraModel.Focus");
				int clicks = Count("Sim.ClickedOn(");
				Host.Execute("mouse 0x10 up");
				Assert.Equal(focuses, Count("CameraModel.Focus"));
				Assert.Equal(clicks + 1, Count("Sim.ClickedOn("));
			}
			finally
			{
				foreach (string answer in answers)
				{
					GameStandIn.Answers.Remove(answer);
				}
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
			}
		}
	}
}
