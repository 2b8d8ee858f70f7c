using System.Linq;
using Sims3.SimIFace;
using Sims3.Game;
using Xunit;

namespace Sims3.UI.Tests
{
	// Options, store and online: every test runs on the UI that the start's own boot code brings up.
	[Collection("UI")]
	public class OnlineTests
	{
		private const string kOptionsOk = "0xA83F6208";
		private const string kOptionsCancel = "0xA83F6209";
		private const string kEdgeScrolling = "0xA83F6251";
		private const string kGamePlayTab = "0xA83F6203/0x5C27460";

		public OnlineTests()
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

		// Opens the options, turns edge scrolling on in the gameplay tab, and closes with the button given.
		private static string ToggleEdgeScrolling(string closeButton)
		{
			DeviceConfig.SetOption("EdgeScrolling", 0);
			Host.Execute("call Sims3.UI.OptionsDialog.Show");
			Host.Execute("click " + kGamePlayTab);
			Host.Execute("click " + kEdgeScrolling);
			string screen = Host.Execute("click " + closeButton);
			Assert.DoesNotContain("Button " + kEdgeScrolling, screen);
			uint value;
			DeviceConfig.GetOption("EdgeScrolling", out value);
			return value.ToString();
		}

		// J27: edge scrolling turned on and OK keeps the option in the engine, tells the model, and reopening shows it on.
		[Fact]
		public void OptionsKeepEdgeScrollingOnOk()
		{
			int changed = Count("OptionsModel.OnOptionsChanged()");
			Assert.Equal("1", ToggleEdgeScrolling(kOptionsOk));
			Assert.Equal(changed + 1, Count("OptionsModel.OnOptionsChanged()"));
			Host.Execute("call Sims3.UI.OptionsDialog.Show");
			string screen = Host.Execute("click " + kGamePlayTab);
			Assert.Contains("Button " + kEdgeScrolling + " [selected]", screen);
			Host.Execute("click " + kOptionsCancel);
			DeviceConfig.SetOption("EdgeScrolling", 0);
		}

		// Cancel keeps nothing and tells the model nothing.
		[Fact]
		public void OptionsCancelKeepsNothing()
		{
			int changed = Count("OptionsModel.OnOptionsChanged()");
			Assert.Equal("0", ToggleEdgeScrolling(kOptionsCancel));
			Assert.Equal(changed, Count("OptionsModel.OnOptionsChanged()"));
		}

		// J29: offline, the sign-in shows the code's not-connected message and calls nothing after it.
		[Fact]
		public void SignInOfflineShowsTheMessageAndCallsNothing()
		{
			int successes = Count("OnSuccess(");
			string screen = Host.Execute("call Sims3.UI.Dialogs.LoginDialog.PromptIfSuccessCall OnSuccess");
			Assert.Contains("\"Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg\"", screen);
			screen = Host.Execute("click 2");
			Assert.DoesNotContain("NetworkNotConnected", screen);
			Assert.Equal(successes, Count("OnSuccess("));
		}

		// Signed in, the sign-in asks nothing and calls what comes after it.
		[Fact]
		public void SignedInCallsWhatComesAfter()
		{
			int successes = Count("OnSuccess(");
			OnlineFeatures.SignedIn = true;
			try
			{
				string screen = Host.Execute("call Sims3.UI.Dialogs.LoginDialog.PromptIfSuccessCall OnSuccess");
				Assert.DoesNotContain("NetworkNotConnected", screen);
				Assert.Equal(successes + 1, Count("OnSuccess("));
			}
			finally
			{
				OnlineFeatures.SignedIn = false;
			}
		}
	}
}
