using System.Diagnostics;
using System.Linq;
using System.Threading;
using Sims3.SimIFace;
using Sims3.Game;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Sims3.UI.Tests
{
	// The engine is one per process: every test runs on the UI that the start's own boot code brings up.
	[Collection("UI")]
	public class StartTests
	{
		public StartTests()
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

		// The main menu comes up, the installation check refuses, and the game quits.
		[Fact]
		public void MainMenuComesUpAndTheLicenceCheckQuitsTheGame()
		{
			GameStandIn.Set("LocalizationModel.LocalizeString", "Refused");
			string screen = Host.ShowMainMenu();
			Assert.Contains("MainMenu", screen);
			Assert.Contains("\"Refused\"", screen);
			Assert.False(Host.QuitRequested);
			// The tooltip manager runs: over the options button, its tooltip comes up in the tooltip layer.
			Host.NativeUI.SetCursorPosition(new Vector2(1000f, 20f));
			Stopwatch waited = Stopwatch.StartNew();
			while (!screen.Contains("Window 0x372D508") && waited.ElapsedMilliseconds < 5000)
			{
				Thread.Sleep(50);
				screen = Host.Frames(1);
			}
			Assert.Matches("Window 0x372D508\\n(.*\\n)*? *Text 0x\\w+ \"Refused\"", screen);
			Host.NativeUI.SetCursorPosition(new Vector2(-1f, -1f));
			for (int i = 0; i < 4 && !Host.QuitRequested; i++)
			{
				Host.Execute("click 2");
			}
			Assert.True(Host.QuitRequested);
			// The game would end here; the messages still up are closed for the tests that follow.
			for (int i = 0; i < 4 && Host.Frames(0).Contains("Button 0x2 \"OK\""); i++)
			{
				Host.Execute("click 2");
			}
			GameStandIn.Answers.Remove("LocalizationModel.LocalizeString");
		}

		// The accept/cancel prompt shows its text, answers the button clicked, and locks the clock meanwhile.
		[Theory]
		[InlineData(2, "True")]
		[InlineData(3, "False")]
		public void AcceptCancelPromptAnswersTheButtonClicked(int button, string answer)
		{
			GameStandIn.Set("ClockSpeedModel.CurrentGameSpeed", "Normal");
			int locks = Calls().Count(c => c.StartsWith("ClockSpeedModel.LockGameSpeed("));
			string screen = Host.Execute("call Sims3.UI.AcceptCancelDialog.Show \"Sure?\"");
			Assert.Contains("Text 0x1 \"Sure?\"", screen);
			Assert.Equal(locks + 1, Calls().Count(c => c.StartsWith("ClockSpeedModel.LockGameSpeed(")));
			int unlocks = Calls().Count(c => c.StartsWith("ClockSpeedModel.UnlockGameSpeed"));
			screen = Host.Execute("click " + button);
			Assert.Contains("Sims3.UI.AcceptCancelDialog.Show => " + answer, screen);
			Assert.DoesNotContain("Sure?", screen);
			Assert.True(Calls().Count(c => c.StartsWith("ClockSpeedModel.UnlockGameSpeed")) > unlocks);
		}
		// The prompt's keyboard triggers: OK confirms; forward moves the selection to Cancel, which OK then activates.
		[Theory]
		[InlineData("0x042B0000", "True")]
		[InlineData("0x042B0002 0x042B0000", "False")]
		public void AcceptCancelPromptAnswersItsTriggers(string triggers, string answer)
		{
			Host.Execute("call Sims3.UI.AcceptCancelDialog.Show \"Sure?\"");
			string screen = "";
			foreach (string code in triggers.Split(' '))
			{
				screen = Host.Execute("trigger " + code);
			}
			Assert.Contains("Sims3.UI.AcceptCancelDialog.Show => " + answer, screen);
		}

		// With modal dialogs off the prompt answers false unseen, unless it is forced to show.
		[Fact]
		public void AcceptCancelPromptHonoursModalDialogsOff()
		{
			ModalDialog.EnableModalDialogs = false;
			try
			{
				string screen = Host.Execute("call Sims3.UI.AcceptCancelDialog.Show \"Quiet?\"");
				Assert.Contains("Sims3.UI.AcceptCancelDialog.Show => False", screen);
				Assert.DoesNotContain("Quiet?", screen);
				screen = Host.Execute("call Sims3.UI.AcceptCancelDialog.Show \"Forced?\" true");
				Assert.Contains("Text 0x1 \"Forced?\"", screen);
				Host.Execute("click 3");
			}
			finally
			{
				ModalDialog.EnableModalDialogs = true;
			}
		}
	}
}
