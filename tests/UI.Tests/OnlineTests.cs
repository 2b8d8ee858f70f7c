using System;
using System.Collections.Generic;
using System.Linq;
using Sims3.SimIFace;
using Sims3.SimIFace.SocialFeatures;
using Sims3.Game;
using Xunit;

namespace Sims3.UI.Tests
{
	// Options, store and online: every test runs on the UI that the start's own boot code brings up.
	[Collection("UI")]
	public class OnlineTests : IDisposable
	{
		private readonly List<string> mSet = new List<string>();

		private const string kOptionsOk = "0xA83F6208";
		private const string kOptionsCancel = "0xA83F6209";
		private const string kEdgeScrolling = "0xA83F6251";
		private const string kGamePlayTab = "0xA83F6203/0x5C27460";

		public OnlineTests()
		{
			Host.Boot();
			// Wrappers that earlier tests dropped are finalized and pooled now, not in the middle of a test:
			// a wrapper given back to the pool by the finalizer while this test runs can come back as the
			// wrapper of another window (seen as the gift grid's items going to another window).
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}

		// Answers of the game's models for this test only, as "Model.Member", "value" pairs.
		private void Set(params string[] pairs)
		{
			for (int i = 0; i < pairs.Length; i += 2)
			{
				GameStandIn.Set(pairs[i], pairs[i + 1]);
				mSet.Add(pairs[i]);
			}
		}

		// Answers of a model member for its next calls, one by one (null: its plain answer).
		private void SetByCall(string member, params string[] answers)
		{
			int done = Count(member);
			for (int i = 0; i < answers.Length; i++)
			{
				if (answers[i] != null)
				{
					Set(member + "." + (done + i + 1), answers[i]);
				}
			}
		}

		public void Dispose()
		{
			foreach (string member in mSet)
			{
				GameStandIn.Answers.Remove(member);
			}
			OnlineFeatures.SignedIn = false;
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

		// Runs a command that makes the call once more; the screen after it.
		private static string Adds(string call, string command)
		{
			int before = Count(call);
			string screen = Host.Execute(command);
			Assert.Equal(before + 1, Count(call));
			return screen;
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

		// Edge scrolling turned on and OK keeps the option in the engine, tells the model, and reopening shows it on.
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

		// The graphics tab with two display modes: the second picked and OK changes the mode and brings up the
		// rollback prompt; kept, the mode stays, reverted, the first comes back.
		[Theory]
		[InlineData("1", 1280u)]
		[InlineData("2", 1024u)]
		public void OptionsChangeTheResolutionAndAskToKeepIt(string button, uint width)
		{
			bool fullScreen;
			Resolution first = DeviceConfig.GetCurrentResolution(out fullScreen);
			Host.Execute("call Sims3.UI.OptionsDialog.Show");
			Host.Execute("pick 0xA83F6211 1");
			string screen = Host.Execute("click " + kOptionsOk);
			Assert.Contains("Button 0x1 \"OK\"", screen);
			Assert.Equal(1280u, DeviceConfig.GetCurrentResolution(out fullScreen).mWidth);
			screen = Host.Execute("click " + button);
			Assert.DoesNotContain("Button 0x1 \"OK\"", screen);
			Assert.Equal(width, DeviceConfig.GetCurrentResolution(out fullScreen).mWidth);
			DeviceConfig.SetCurrentResolution(first, false);
		}

		// Aging turned off in the extended gameplay tab and story progression turned on in the demographics tab reach the model on OK.
		[Fact]
		public void OptionsAgingAndStoryProgressionReachTheModel()
		{
			// The model names both options' keys, unset here: both are kept under the empty name.
			uint kept;
			DeviceConfig.GetOption("", out kept);
			GameStandIn.Set("OptionsModel.AllowAgingOptions", "true");
			Host.Execute("call Sims3.UI.OptionsDialog.Show");
			Host.Execute("click 0xA83F6255/0x5C27460");
			Host.Execute("click 0xB4B9F816/0xA83F6256");
			Host.Execute("click 0xDC34FD0/0x5C27460");
			Host.Execute("click 0xDC255B0/0xA83F6257");
			Adds("OptionsModel.StoryProgressionEnabled = True", "click " + kOptionsOk);
			Assert.Contains("OptionsModel.AgingEnabled = True", Calls());
			DeviceConfig.SetOption("", kept);
			GameStandIn.Answers.Remove("OptionsModel.AllowAgingOptions");
		}

		// The music tab lists the two custom tracks the model gives; previewing one takes the model's music mode off.
		[Fact]
		public void OptionsMusicTabListsTheCustomTracks()
		{
			int next = Count("OptionsModel.GetCustomMusicInfo(") + 1;
			string info = "OptionsModel.GetCustomMusicInfo.info.";
			SetByCall("OptionsModel.GetCustomMusicInfo", "true", "true");
			Set(info + next + ".mSongName", "Sunrise", info + next + ".mSongKey", "a.mp3", info + (next + 1) + ".mSongName", "Rain", info + (next + 1) + ".mSongKey", "b.mp3");
			Host.Execute("call Sims3.UI.OptionsDialog.Show");
			Host.Execute("click 0xA83F6205/0x5C27460");
			string screen = Host.Execute("pick 0xA83F6299 0");
			Assert.Contains("Text 0x1 \"Sunrise\"", screen);
			Assert.Contains("Text 0x1 \"Rain\"", screen);
			Host.Execute("pick 0xA83F6296 1");
			Adds("OptionsModel.CurMusicMode = 0", "click 0xA83F6297");
			Host.Execute("click " + kOptionsCancel);
		}

		// Of two songs, the second checked goes to the playlist; OK answers the playlist set, Cancel none.
		[Theory]
		[InlineData("0xA83F6208", "[Songs.2]")]
		[InlineData("0xA83F6209", "[]")]
		public void PlaylistAnswersTheSongsChecked(string button, string answer)
		{
			Set("Songs", "2", "Songs.1.SongDisplayName", "Sunrise", "Songs.1.SongFileName", "a.mp3", "Songs.2.SongDisplayName", "Rain", "Songs.2.SongFileName", "b.mp3");
			string screen = Host.Execute("call Sims3.UI.View.SetPlayListDialog.Show 0 Songs null");
			Assert.Matches("Text 0x1 \"Sunrise\"(.*\\n)*.*Text 0x1 \"Rain\"", screen);
			screen = Host.Execute("click 0xC85D360/2");
			Assert.Matches("TableContainer 0xA83F6296(.*\\n)*.*Text 0x1 \"Rain\"", screen);
			Assert.Contains("SetPlayListDialog.Show => " + answer + "\n", Host.Execute("click " + button));
		}

		// Offline, the sign-in shows the code's not-connected message and calls nothing after it.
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

		// Signed in, in live mode, with the two posts that the wall's request hands back: the wall picked from the puck's
		// options menu, its screen.
		private string OpenWallFromThePuck()
		{
			OnlineFeatures.SignedIn = true;
			Set("ConnectedDialogModel.RequestWallPosts.callback", "done", "Wall.GetNumberOfWallPosts", "2", "Wall.GetWallPostXroadsID.1", "7",
				"Wall.GetWallPostXroadsID.2", "8", "Wall.GetWallPostAuthor.7", "Ann", "Wall.GetWallPostText.7", "Nice lot",
				"Wall.GetWallPostAuthor.8", "Bob", "Wall.GetWallPostText.8", "New kitchen");
			Host.Execute("frames 5");
			string[] menu = Host.Execute("click 0x8FEFFA16").Split('\n').Where(l => l.Contains("Text 0x2 \"")).ToArray();
			int wall = Array.FindIndex(menu, l => l.Contains("\"Ui/Caption/Options:ConnectedDialog\""));
			return Adds("ConnectedDialogModel.RequestWallPosts(", "pick 0x3960c001 " + wall);
		}

		// Signed in, the wall from the puck's menu shows the two posts its request handed back; a comment typed under the
		// second and sent reaches the online service and shows under that post; an empty one can't be sent.
		[Fact]
		public void WallShowsThePostsAndSendsAComment()
		{
			InLiveMode(() =>
			{
				try
				{
					string screen = OpenWallFromThePuck();
					Assert.Matches("Text 0xC219372 \"Ann\"\\n(.*\\n)*.*Text 0xC219373 \"Nice lot\"(.*\\n)*.*Text 0xC219372 \"Bob\"\\n(.*\\n)*.*Text 0xC219373 \"New kitchen\"", screen);
					// The second post's comment row, at its place on screen.
					Host.Execute("mouse 0xC219A91 down 100 490");
					Assert.Contains("Button 0xC219A92 \"Comment\" [disabled]", Host.Execute("type 0xC219A91 \"\""));
					Assert.StartsWith("Nothing took", Host.Execute("click 0xC219A92 900 490"));
					Assert.False(Wall.SentComments.ContainsKey(8));
					Host.Execute("type 0xC219A91 Lovely");
					screen = Host.Execute("click 0xC219A92 900 490");
					Assert.Equal(new[] { "Lovely" }, Wall.SentComments[8]);
					Assert.Matches("Text 0xC219373 \"New kitchen\"\\n.*Window 0xC219371\\n(.*\\n){2}.*Text 0xC229631 \"Lovely\"", screen);
				}
				finally
				{
					Host.Execute("click 0xC219374");
					Wall.SentComments.Clear();
				}
			});
		}

		// The wall's friends tab lists the two friends the online service holds once a filter is picked; the second
		// picked opens that friend's profile with the friend's name.
		[Fact]
		public void WallListsTheFriendsAndOpensTheOnePicked()
		{
			Set("Friends.GetNumberOfFriends", "2", "Friends.GetCrossroadsName.1", "Ann", "Friends.GetCrossroadsName.2", "Bob", "Friends.GetNucleusID.1", "11",
				"Friends.GetNucleusID.2", "12", "ConnectedDialogModel.RequestProfile.callback", "done", "Profile.GetPrivacySettingsIsProfileViewable.12", "true",
				"Profile.GetProfileName.12", "Bob");
			InLiveMode(() =>
			{
				try
				{
					OpenWallFromThePuck();
					Host.Execute("click 0xC352CE0/0x5C27460");
					string screen = Host.Execute("pick 0xC2BE3C0 0");
					Assert.Matches("Button 0x100\\n.*Text 0xC217C20 \"Ann\"\\n.*Button 0x101\\n.*Text 0xC217C20 \"Bob\"\\n", screen);
					int requests = Count("ConnectedDialogModel.RequestProfile(12,");
					screen = Host.Execute("click 0x101");
					Assert.True(Count("ConnectedDialogModel.RequestProfile(12,") > requests);
					Assert.Contains("Text 0xC33EA42 \"Bob\"", screen);
				}
				finally
				{
					for (int i = 0; i < 2 && UIManager.GetModalWindow() != null; i++)
					{
						Host.Execute("click 0xC219374");
					}
				}
			});
		}

		// The friend search takes no name of one to three letters; a longer one is searched for in the game picked.
		[Fact]
		public void FriendSearchAsksTheModelForALongEnoughName()
		{
			Host.Execute("call Sims3.UI.FriendSearchDialog.Show Found");
			Assert.Contains("Button 0x3 \"OK\" [disabled]", Host.Execute("type 0xA Ann"));
			Assert.Contains("Button 0x3 \"OK\"\n", Host.Execute("type 0xA Annie"));
			Host.Execute("pick 0xB 2");
			string screen = Adds("ConnectedDialogModel.RequestSearchUsersList(0, \"Annie\", False, EP7,", "click 3");
			Assert.Contains("FriendSearchDialog.Show => Annie", screen);
		}

		// Sharing can't be confirmed until a network is picked; then it answers the networks picked.
		[Fact]
		public void ShareAnswersTheNetworksPicked()
		{
			Assert.Contains("Button 0x2 \"OK\" [disabled]", Host.Execute("call Sims3.UI.ShareToSocialNetwork.Show Share?"));
			Host.Execute("click 4/9");
			Host.Execute("click 5/9");
			// Both flags: FacebookSelected (1) and TwitterSelected (2).
			Assert.Contains("ShareToSocialNetwork.Show => 3\n", Host.Execute("click 2"));
		}

		// The greeting card shows its title and text; signed in without a registered game, sharing says so and
		// leaves the card up; Cancel answers false.
		[Fact]
		public void GreetingCardNeedsARegisteredGameToShare()
		{
			Set("Card.Title", "Happy", "Card.Description", "To all");
			OnlineFeatures.SignedIn = true;
			string screen = Host.Execute("call Sims3.UI.Dialogs.CrossroadsShareGreetingCardDialog.Show Card");
			Assert.Contains("TextEdit 0xAE15650 \"Happy\"", screen);
			Assert.Contains("TextEdit 0xAE15630 \"To all\"", screen);
			Host.Execute("click 2");
			screen = Host.Frames(2);
			Assert.Contains("Text 0x1 \"Ui/Caption/Passport:NoRegisteredGames\"", screen);
			screen = Host.Execute("click 2");
			Assert.Contains("TextEdit 0xAE15650 \"Happy\"", screen);
			Assert.Contains("CrossroadsShareGreetingCardDialog.Show => False", Host.Execute("click 3"));
		}

		// With connected notices on, signed in, the home notice first (as the manager asks) and then the notice the
		// command makes; the screen once it has glided in. The manager is unloaded after the test given.
		private static void WithConnectedNotice(string command, Action<string> test)
		{
			OnlineFeatures.SignedIn = true;
			DeviceConfig.SetOption("ReceiveConnectTNS", 1);
			try
			{
				Host.Execute("call Sims3.UI.NotificationManager.Load");
				Host.Execute("call Sims3.UI.ConnectHomeNotification.Create");
				Host.Execute(command);
				System.Threading.Thread.Sleep(700);
				string screen = Host.Frames(2);
				Assert.Contains("Button 0x994F90D \"Connected\" [selected]", screen);
				test(screen);
			}
			finally
			{
				DeviceConfig.SetOption("ReceiveConnectTNS", 0);
				Host.Execute("call Sims3.UI.NotificationManager.Unload");
			}
		}

		// A new post comes up through the notification manager under the Connected tab, with the post's text and
		// author that the online service holds; closing it goes back to the home notice.
		[Fact]
		public void NewPostComesUpAsAConnectedNotice()
		{
			Set("HudModel.CurrentGameSpeed", "Normal", "Wall.GetWallPostText.7", "Nice lot", "Wall.GetWallPostAuthor.7", "Ann");
			WithConnectedNotice("call Sims3.UI.ConnectedNewPost.Create 7", screen =>
			{
				Assert.Contains("Text 0xC \"UI/Wall/TNS:NewPost (Ann)\"", screen);
				Assert.Contains("Text 0xA \"Nice lot\"", screen);
				screen = Host.Execute("click 20");
				Assert.DoesNotContain("Nice lot", screen);
				Assert.Contains("Button 0x7 \"Post\" [disabled]", screen);
			});
		}

		// Friend invites that came while away come up as one Connected notice that counts them; its close button takes it away.
		[Fact]
		public void OfflineFriendInvitesComeUpCounted()
		{
			Set("HudModel.CurrentGameSpeed", "Normal");
			WithConnectedNotice("call Sims3.UI.ConnectedOfflineMsg.Create PendingFriends 2", screen =>
			{
				Assert.Contains("Text 0xC \"Ui/Tooltip/NotificationManager:FriendInvites\"", screen);
				Assert.Contains("Text 0xA \"Ui/Tooltip/NotificationManager:NumFriendInvites (2)\"", screen);
				Assert.DoesNotContain("FriendInvites", Host.Execute("click 20"));
			});
		}

		// Connected messages turned on in the options' network tab and OK keep the option and bring up the home notice.
		[Fact]
		public void OptionsTurnOnTheConnectedNotices()
		{
			Set("HudModel.CurrentGameSpeed", "Normal", "OptionsModel.CanShowConnectedTNS", "True");
			DeviceConfig.SetOption("ReceiveConnectTNS", 0);
			try
			{
				Host.Execute("call Sims3.UI.NotificationManager.Load");
				Host.Execute("call Sims3.UI.OptionsDialog.Show");
				Host.Execute("click 0xC8858D0/0x5C27460");
				Host.Execute("click 0xCFF3760");
				Host.Execute("click " + kOptionsOk);
				System.Threading.Thread.Sleep(700);
				string screen = Host.Frames(2);
				Assert.Contains("Button 0x994F90D \"Connected\" [selected]", screen);
				Assert.Contains("Button 0x7 \"Post\" [disabled]", screen);
				uint value;
				DeviceConfig.GetOption("ReceiveConnectTNS", out value);
				Assert.Equal(1u, value);
			}
			finally
			{
				DeviceConfig.SetOption("ReceiveConnectTNS", 0);
				Host.Execute("call Sims3.UI.NotificationManager.Unload");
			}
		}

		// With no blog, making one calls the model; an empty name can't be created, a name can.
		[Fact]
		public void BlogIsMadeWithANameOnly()
		{
			Host.Execute("call Sims3.UI.BlogAppDialog.Show 5");
			Adds("BlogAppModel.CreateNewBlog(0000000000000005,", "click 0xE69AB60");
			string screen = Host.Execute("type 0xE69AB6D \"\"");
			Assert.Contains("Button 0xE69AB6F \"UI/Caption/BlogApp:CreateThisBlog\" [disabled]", screen);
			screen = Host.Execute("type 0xE69AB6D Cooking");
			Assert.Contains("Button 0xE69AB6F \"UI/Caption/BlogApp:CreateThisBlog\"\n", screen);
			Adds("BlogAppModel.CreateThisBlog(0000000000000005,", "click 0xE69AB6F");
			Assert.Contains("Sims3.UI.BlogAppDialog.Show => done", Host.Execute("click 4"));
		}

		// With a blog, the app starts the model's blog and a post typed and sent reaches it.
		[Fact]
		public void BlogPostReachesTheModel()
		{
			Set("BlogAppModel.SimHasABlog", "true", "BlogAppModel.GetRecentPostTitles", "3", "BlogAppModel.GetRecentPostFollowers", "3");
			Adds("BlogAppModel.InitBlogApp(0000000000000006)", "call Sims3.UI.BlogAppDialog.Show 6");
			Host.Execute("click 0xE69AB67");
			Host.Execute("type 0xEA214A0 Hello");
			string screen = Host.Execute("click 0xEA21310");
			Assert.Contains("Sims3.UI.BlogAppDialog.Show => done", screen);
			Assert.Contains("BlogAppModel.CreateCustomBlogPost(0000000000000006, \"Hello\")", Calls());
		}

		// Of two photos the view shows the first, previous off; deleting it shows the second, next off too.
		[Fact]
		public void BlogPhotoViewShowsTheNextAfterADelete()
		{
			Set("BlogAppModel.SimHasABlog", "true", "BlogAppModel.GetRecentPostTitles", "3", "BlogAppModel.GetRecentPostFollowers", "3",
				"BlogAppModel.GetPhotosForBlog", "2", "BlogAppModel.GetPhotosForBlog.1.Caption", "One", "BlogAppModel.GetPhotosForBlog.2.Caption", "Two");
			Host.Execute("call Sims3.UI.BlogAppDialog.Show 6");
			Host.Execute("click 0xE69AB69");
			string screen = Host.Frames(3);
			Assert.Contains("TextEdit 0xE9FE190 \"One\"", screen);
			Assert.Contains("Button 0xE8AB481 [disabled]", screen);
			Assert.Contains("Button 0xE8AB482\n", screen);
			screen = Host.Execute("click 0xE9FE180");
			Assert.Contains("TextEdit 0xE9FE190 \"Two\"", screen);
			Assert.Contains("Button 0xE8AB482 [disabled]", screen);
			Assert.Contains("Sims3.UI.BlogAppDialog.Show => done", Host.Execute("click 4"));
		}

		// Dating: two messages show; accepting the second tells it and stamps it accepted.
		[Fact]
		public void DatingMessagesShowAndOneIsAccepted()
		{
			Set("Msgs", "2", "Msgs.1.LocalizedName", "Ann", "Msgs.2.LocalizedName", "Bob", "Msgs.2.Acceptable", "true");
			string screen = Host.Execute("call Sims3.UI.OnlineDating.CheckMessagesDialog.Show Msgs");
			Assert.Matches("Text 0xDFC2542 \"Ann\"(.*\\n)*.*Text 0xDFC2542 \"Bob\"", screen);
			screen = Host.Execute("click 0xDFC2546");
			Assert.Contains("Window 0xDFC2545 \"Accepted\"", screen);
			Assert.Contains("Msgs.2.AcceptRequest()", Calls());
			Assert.DoesNotContain("Msgs.1.AcceptRequest()", Calls());
			Host.Execute("click 0xDFC2500");
		}

		// Browsing two profiles: one picked, next and previous move between them, and sending picks that one.
		[Fact]
		public void DatingProfileIsPickedAndSent()
		{
			Set("Profiles", "2", "Profiles.1.LocalizedName", "Ann", "Profiles.1.IsFemale", "true", "Profiles.2.LocalizedName", "Eve", "Profiles.2.IsFemale", "true");
			string screen = Host.Execute("call Sims3.UI.OnlineDating.BrowseDatingProfilesDialog.Show Profiles true");
			Assert.Matches("Text 0x241 \"Ann\"(.*\\n)*.*Text 0x241 \"Eve\"", screen);
			Assert.StartsWith("Nothing took", Host.Execute("click 0xDF95011"));
			screen = Host.Execute("pick 0xDF95003 1");
			Assert.Contains("Text 0xDC8E006 \"Eve\"", screen);
			Assert.Contains("Button 0xDF95013 \"Next\" [disabled]", screen);
			screen = Host.Execute("click 0xDF95012");
			Assert.Contains("Text 0xDC8E006 \"Ann\"", screen);
			screen = Host.Execute("click 0xDF95011");
			Assert.Contains("BrowseDatingProfilesDialog.Show => Profiles.1", screen);
		}

		// The profile editor keeps the body type picked on OK and answers nothing on Cancel.
		[Theory]
		[InlineData("0xDC8E001", "Prof", "Prof.BodyType = Athletic")]
		[InlineData("0xDC8E002", "null", null)]
		public void DatingProfileEditorAnswersItsButton(string button, string answer, string call)
		{
			Set("Prof.LocalizedName", "Ann");
			string screen = Host.Execute("call Sims3.UI.OnlineDating.CreateProfileDialog.Show Prof true");
			Assert.Contains("Text 0xDC8E006 \"Ann\"", screen);
			int kept = Count("Prof.BodyType = ");
			Host.Execute("pick 0xDC8E008 1");
			screen = Host.Execute("click " + button);
			Assert.Contains("CreateProfileDialog.Show => " + answer + "\n", screen);
			Assert.Equal(call == null ? kept : kept + 1, Count(call ?? "Prof.BodyType = "));
		}

		// The sim finder hands the model its choices and finds; the relationship changer, not set up, hides confirm.
		[Fact]
		public void SimFinderAndRelationshipChangerAnswerTheModel()
		{
			Host.Execute("call Sims3.UI.SimFinderAppDialog.Show 5");
			Adds("SimFinderAppModel.ChangeGendersOfAges(", "pick 0xEA61810 1");
			Assert.Contains("SimFinderAppDialog.Show => done", Adds("SimFinderAppModel.FindASim(0000000000000005)", "click 0xEA61970"));
			string screen = Host.Execute("call Sims3.UI.TransmorgrifierAppDialog.Show 5");
			Assert.DoesNotContain("Button 0xE8B9E00", screen);
			Adds("TransmorgrifierAppModel.SetupSourceSim(", "click 0xEB20563");
			Assert.Contains("TransmorgrifierAppDialog.Show => False", Host.Execute("click 0xE8BA530"));
		}

		// Social groups show the group's activities and switch groups; closing calls nobody.
		[Fact]
		public void SocialGroupsShowAndSwitch()
		{
			Set("SmartphoneModel.GetSimsToShow", "3", "SmartphoneModel.GetLocalizedActivityStringFromRandomCountAndKey", "2",
				"SmartphoneModel.GetLocalizedActivityStringFromRandomCountAndKey.1", "Chess", "SmartphoneModel.GetLocalizedActivityStringFromRandomCountAndKey.2", "Robots");
			string screen = Host.Execute("call Sims3.UI.Controller.Smartphone.SocialGroupsUI.Show 5 null");
			Assert.Contains("Text 0xEC32190 \"Chess\nRobots\"", screen);
			screen = Host.Execute("click 0xE7C0CD1");
			Assert.DoesNotContain("Text 0xEC32190", screen);
			Assert.Contains("Text 0xEC367E0 \"Chess\nRobots\"", screen);
			Assert.Contains("SocialGroupsUI.Show => done, toCall = null\n", Host.Execute("click 4"));
		}

		// The store browser runs modal, its music on, until the engine's close message comes through the store callback.
		[Fact]
		public void StoreBrowserRunsUntilTheEngineClosesIt()
		{
			string screen = Host.Execute("call Sims3.UI.InGameBrowser.Show IGS/Ui/Caption/InGameStore:Title");
			Assert.Contains("Text 0x8D211D0 \"IGS/Ui/Caption/InGameStore:Title\"", screen);
			Assert.DoesNotContain("InGameBrowser.Show =>", Host.Execute("frames 5"));
			screen = Adds("HudModel.StopInGameStoreMusicLoopAudio(", "store 0xE");
			Assert.Contains("Sims3.UI.InGameBrowser.Show => done", screen);
			Assert.DoesNotContain("InGameStore:Title", screen);
		}

		// Signed in with two friends, the second is picked; a gift of a pack the friend lacks is disabled, the other
		// picked, a comment typed, and Finish confirmed saves the gift.
		[Fact]
		public void GiftGoesToTheFriendPicked()
		{
			OnlineFeatures.SignedIn = true;
			Set("OnlineGiftingWizardModel.GetNumberOfFriends", "2", "OnlineGiftingWizardModel.RequestFriends.f", "done",
				"Friends.GetCrossroadsName.1", "Ann", "Friends.GetCrossroadsName.2", "Bob", "Friends.GetNucleusID.1", "11", "Friends.GetNucleusID.2", "12",
				"Profile.GetProfileName.12", "Bob", "OnlineGiftingWizardModel.CanHouseholdAfford", "true",
				"OnlineGiftingWizardModel.GatherGiftableItems", "2", "OnlineGiftingWizardModel.GatherGiftableItems.1.mObjectName", "Lamp",
				"OnlineGiftingWizardModel.GatherGiftableItems.1.mProductVersion", "EP1", "OnlineGiftingWizardModel.GatherGiftableItems.2.mObjectName", "Chair",
				"OnlineGiftingWizardModel.GatherGiftableItems.2.mObjectID", "7", "OnlineGiftingWizardModel.GatherGiftableItems.2.mProductVersion", "BaseGame",
				"OnlineGiftingWizardModel.GatherGiftableItems.2.mNeededInstalledVersion", "BaseGame");
			SetByCall("OnlineGiftingWizardModel.CurrentState", null, null, "PickAGift", "TypeAComment");
			SetByCall("OnlineGiftingWizardModel.AcceptAndAdvance", "PickAGift", "TypeAComment", "FlowComplete");
			string screen = Host.Execute("call Sims3.UI.OnlineGiftingWizardController.Show");
			Assert.Matches("Text 0x2 \"Ann\"(.*\\n)*.*Text 0x2 \"Bob\"", screen);
			Assert.Contains("Button 0xC5A12D0 \"Next\" [disabled]", screen);
			Assert.Contains("Text 0xCE5A120 \"Bob\"", Host.Execute("click 0x101"));
			screen = Adds("OnlineGiftingWizardModel.AcceptAndAdvance(12)", "click 0xC5A12D0");
			Assert.Matches("Button 0xD5F41C0 \\[disabled\\]\\n *Text 0xC217C20 \"Lamp\"", screen);
			Assert.Matches("Button 0xD5F41C0\\n *Text 0xC217C20 \"Chair\"", screen);
			Adds("OnlineGiftingWizardModel.GiftSelected(", "click 0xD5F41C0");
			Host.Execute("click 0xC5A12D0");
			Host.Execute("type 0xD645E80 Enjoy");
			Adds("OnlineGiftingWizardModel.SetUserMessage(\"Enjoy\")", "click 0xC5A12D0");
			screen = Adds("OnlineGiftingWizardModel.SaveAndEnd()", "click 2");
			Assert.Contains("OnlineGiftingWizardController.Show => done", screen);
		}

		// A received care package lists its gifts and answers accepted; a mystery gift declined answers not.
		[Fact]
		public void ReceivedGiftsAnswerTheButtonClicked()
		{
			Set("Gifts", "2", "Gifts.1.mName", "Lamp", "Gifts.1.mSenderName", "Ann", "Gifts.2.mName", "Chair", "Gift.mName", "Vase");
			string screen = Host.Execute("call Sims3.UI.CarePackageOpenedPopup.Show Gifts");
			Assert.Contains("Text 0xDC0B960 \"Ann\"", screen);
			Assert.Contains("\n• Lamp\n• Chair\"", screen);
			Assert.Contains("CarePackageOpenedPopup.Show => True", Host.Execute("click 0xDB8F520"));
			screen = Host.Execute("call Sims3.UI.MysteryGiftOpenedPopup.Show Gift");
			Assert.Contains("MysteryGiftBoxItemGranted (Vase)", screen);
			Assert.Contains("MysteryGiftOpenedPopup.Show => False", Host.Execute("click 0xDB8F530"));
		}

		// The host wizard steps through venue, sim and challenge, each the second shown, and confirming saves the flow.
		[Fact]
		public void PassportWizardStepsToTheEnd()
		{
			OnlineFeatures.SignedIn = true;
			SetByCall("PassportWizard.CurrentState", null, null, "PickASim", "PickAChallenge");
			SetByCall("PassportWizard.AcceptAndAdvance", "PickASim", "PickAChallenge", "FlowComplete");
			Set("PassportWizard.GetEligibleSims", "2", "PassportWizard.GetEligibleSims.1.mGuid", "21", "PassportWizard.GetEligibleSims.2.mGuid", "22",
				"PassportWizard.GetChallenges", "2", "PassportWizard.GetChallenges.1", "31", "PassportWizard.GetChallenges.2", "32");
			SetByCall("PassportModel.GetSimName", "Ann", "Bob");
			Host.Execute("call Sims3.UI.PassportWizardController.StartHostWizard");
			Assert.Contains("Text 0xCE5A120 \"Hangout\"", Host.Execute("click 0xC5A4BD1"));
			Adds("PassportWizard.AcceptAndAdvance(1)", "click 0xC5A12D0");
			Assert.Contains("Text 0xCE5A120 \"Bob\"", Host.Execute("click 0xC60DA51"));
			Adds("PassportWizard.AcceptAndAdvance(1)", "click 0xC5A12D0");
			Adds("PassportWizard.GetCrumbStringForChallenge(32)", "click 0xC5A55B1");
			Adds("PassportWizard.AcceptAndAdvance(32)", "click 0xC5A12D0");
			Assert.Contains("PassportWizardController.StartHostWizard => done", Adds("PassportWizard.SaveAndEnd()", "click 2"));
		}

		// Runs a test in live mode, where the passport book opens, and leaves it after.
		private static void InLiveMode(Action test)
		{
			Host.Enter(Responder.GameSubState.LiveMode, 0);
			try
			{
				test();
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Execute("frames 1");
			}
		}

		// The passport book lists two eligible sims; the second picked is sent through the wizard.
		[Fact]
		public void PassportSendsTheSimPicked()
		{
			Set("HudModel.SimImageCache.made", "1", "PassportModel.GetAllPassportEligibleSims", "2", "PassportModel.GetAllPassportEligibleSims.1.mGuid", "21",
				"PassportModel.GetAllPassportEligibleSims.2.mGuid", "22", "PassportModel.CanHouseholdSendASim", "true");
			InLiveMode(() =>
			{
				Assert.Contains("Button 0xC511901 \"Send a sim\"\n", Host.Execute("call Sims3.UI.PassportBookController.Show"));
				Assert.Matches("Button 0x1\\n(.*\\n)*.*Button 0x1\\n", Host.Execute("click 0xC44DD30"));
				Adds("PassportWizard.LaunchSendWizard(0000000000000016)", "click 1");
				Assert.Contains("PassportBookController.Show => done", Host.Execute("click 0xC413D00"));
			});
		}

		// A household that can't send a sim finds "send a sim" disabled, and clicking it launches nothing.
		[Fact]
		public void PassportWithNoSimToSendLaunchesNothing()
		{
			InLiveMode(() =>
			{
				Assert.Contains("Button 0xC511901 \"Send a sim\" [disabled]", Host.Execute("call Sims3.UI.PassportBookController.Show"));
				int launches = Count("PassportWizard.LaunchSendWizard(");
				Assert.StartsWith("Nothing took", Host.Execute("click 0xC511901"));
				Assert.Equal(launches, Count("PassportWizard.LaunchSendWizard("));
				Host.Execute("click 0xC413D00");
			});
		}

		// Signed in, the book lists the wall's challenge ad but not its plain post; accepting the ad asks the game
		// for an open travel slot; with none open, the ad's Accept and "send a sim" are disabled and say so on hover.
		[Fact]
		public void PassportChallengeAdNeedsAnOpenTravelSlot()
		{
			OnlineFeatures.SignedIn = true;
			Set("HudModel.SimImageCache.made", "1", "PassportModel.GetAllPassportEligibleSims", "1", "PassportModel.CanHouseholdSendASim", "true",
				"PassportModel.RequestPassportHWA.callback", "null", "Wall.GetNumberOfWallPosts", "2", "Wall.GetWallPostXroadsID.1", "41",
				"Wall.GetWallPostXroadsID.2", "42", "Wall.GetWallPostType.41", "PASSPORT_CHALLENGE_XROADS_CHALLENGE", "Wall.GetWallPostNucleusID.41", "7",
				"Wall.GetWallPostNucleusID.42", "7", "Wall.GetWallPostText.41", "Cook in Paris", "Wall.GetWallPostText.42", "Hello");
			InLiveMode(() =>
			{
				string screen = Host.Execute("call Sims3.UI.PassportBookController.Show");
				Assert.Contains("Text 0xC219373 \"Cook in Paris\"", screen);
				Assert.DoesNotContain("\"Hello\"", screen);
				Adds("PassportModel.VerifyUserHasOpenSendSlot()", "click 0xC85D4A0");
				Host.Execute("click 0xC413D00");
				Set("Passport.GetAvailableTravelSlot", "6");
				screen = Host.Execute("call Sims3.UI.PassportBookController.Show");
				Assert.Contains("Button 0xC85D4A0 \"Accept\" [disabled]", screen);
				Assert.Contains("Button 0xC511901 \"Send a sim\" [disabled]", screen);
				Assert.Contains("\"Ui/Tooltip/Passport:NoFreeSlots\"", LiveModeTests.Hover("0xC511901", "NoFreeSlots"));
				Host.Execute("click 0xC413D00");
			});
		}

		// Signed in, the dashboard lists the two downloads of the store's manifest; restarting the second posts
		// its address to the launcher and shows it downloading.
		[Fact]
		public void DownloadRestartPostsTheAddressToTheLauncher()
		{
			OnlineFeatures.SignedIn = true;
			string manifest = "CSVFile_List.defaultUserManifest:";
			Set(manifest, "3", manifest + ".1", "productId,shortDescription,packageId", manifest + ".2", "OFB-SIM3:101,Lamp,p101",
				manifest + ".3", "OFB-SIM3:102,Red Vase,p102");
			int posts = OnlineFeatures.PipeMessages.Count;
			Host.Execute("call Sims3.UI.DownloadDashboard.Show");
			string screen = Host.Execute("frames 20");
			Assert.Matches("Text 0x0 \"Lamp\"(.*\\n)*.*Text 0x0 \"Red Vase\"", screen);
			Host.Execute("click 0x8EC5F30/3");
			Assert.Contains("Text 0x0 \"IGS/Ui/Caption/DownloadDashboard:Downloading\"", Host.Execute("frames 20"));
			Assert.Equal(posts + 1, OnlineFeatures.PipeMessages.Count);
			Assert.Equal("LAUNCHER_MESSAGE_SERVER PIPE_HANDLE_URL sims3://download/?ofbId=OFB-SIM3:102&name=Red+Vase&encryptedAuthToken=",
				OnlineFeatures.PipeMessages.Last());
			Assert.Contains("DownloadDashboard.Show => done", Host.Execute("click 0x8EAF3B0"));
			DownloadDashboard.mObjectsQueuedForDownload.Remove("102");
		}

		// In buy mode a featured store item picked shows its price on the preview's buy buttons; bought offline, the
		// sign-in says the network is not connected and nothing is bought; signed in, the game is asked to buy it, answers
		// unpaid though the start set it paid, and the buy buttons stay up with the price.
		[Fact]
		public void FeaturedItemBoughtFromThePreviewStaysUnpaid()
		{
			Set("StoreUI.GetBBFeaturedStoreItems", "1", "StoreUI.GetBBFeaturedStoreItems.1.Type", "Sims3.UI.Store.IFeaturedStoreItem",
				"StoreUI.GetBBFeaturedStoreItems.1.Name", "Store Sofa", "StoreUI.GetBBFeaturedStoreItems.1.PriceString", "200 SimPoints");
			try
			{
				Host.Enter(Responder.GameSubState.BuyMode, 7);
				// Buy mode opens its default room category half a second in.
				System.Threading.Thread.Sleep(600);
				Host.Frames(Host.kFramesPerCommand);
				Host.Execute("click 0x5B17301");
				Host.Execute("click 0x6E8E6D0");
				Host.Execute("pick 0x2102 0");
				// The preview comes up half a second after the pick.
				System.Threading.Thread.Sleep(700);
				Assert.Contains("Button 0x6E23382 \"200 SimPoints\"\n", Host.Frames(Host.kFramesPerCommand));
				int purchases = Count("StoreUI.PurchaseFeaturedStoreItem(");
				Host.Execute("click 0x6E23382");
				Assert.Contains("\"Ui/Caption/SocialFeatures:NetworkNotConnectedTitleMsg\"", Host.Frames(Host.kFramesPerCommand));
				Host.Execute("click 2");
				Assert.Equal(purchases, Count("StoreUI.PurchaseFeaturedStoreItem("));
				OnlineFeatures.SignedIn = true;
				// Set paid from the start, under the name the store model is reached by.
				mSet.AddRange(new[] { "Responder.StoreUI", "Shop.PurchaseFeaturedStoreItem" });
				Host.Execute("set Responder.StoreUI Shop");
				Host.Execute("set Shop.PurchaseFeaturedStoreItem true");
				Host.Execute("click 0x6E23382");
				string screen = Host.Frames(Host.kFramesPerCommand);
				Assert.Equal(1, Count("Shop.PurchaseFeaturedStoreItem(StoreUI.GetBBFeaturedStoreItems.1, null,"));
				Assert.Contains("Button 0x6E23382 \"200 SimPoints\"\n", screen);
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
				// Buy mode's own test counts the purchases asked for in the whole run: this test's are taken off the record.
				lock (GameStandIn.Calls)
				{
					GameStandIn.Calls.RemoveAll(c => c.StartsWith("StoreUI.PurchaseFeaturedStoreItem("));
				}
			}
		}

		// Offline, the dashboard does not come up.
		[Fact]
		public void DownloadDashboardNeedsTheSignIn()
		{
			int music = Count("HudModel.StartInGameStoreMusicLoopAudio(");
			string screen = Host.Execute("call Sims3.UI.DownloadDashboard.Show");
			Assert.Contains("DownloadDashboard.Show => done", screen);
			Assert.DoesNotContain("Button 0x8EAF3B0", screen);
			Assert.Equal(music, Count("HudModel.StartInGameStoreMusicLoopAudio("));
		}

		// Launcher mode: the game loads the content installer with the files it is given, then takes it down.
		private static string RunInstaller(params string[] files)
		{
			string[] args = CommandLine.Args;
			CommandLine.Args = new[] { "-ccinstall" };
			int next = Count("ContentManagerModel.GetNextFilename(");
			GameStandIn.Set("ContentManagerModel.GetFirstFilename", files.Length > 0 ? files[0] : "null");
			for (int i = 1; i <= files.Length; i++)
			{
				GameStandIn.Set("ContentManagerModel.GetNextFilename." + (next + i), i < files.Length ? files[i] : "null");
			}
			try
			{
				Host.Execute("load ContentInstaller");
				string screen = Host.Execute("frames 20");
				Adds("ContentManagerModel.Exit()", "click 0x615DAC1");
				return screen;
			}
			finally
			{
				CommandLine.Args = args;
				GameStandIn.Answers.Remove("ContentManagerModel.GetFirstFilename");
				// The game quits after its installer; here the engine puts it out of sight, and out of reach by its ID.
				uint installer = Host.NativeUI.GetChildByID(Host.NativeUI.GetMainWindow(), 0x60DD718, true);
				Host.NativeUI.SetUInt32Property(installer, 0xEEC1B000, 0);
				Host.NativeUI.SetUInt32Property(installer, 0xEEC1B001, 0);
				Host.NativeUI.DestroyWindow(installer);
			}
		}

		// The content installer installs two package files, lists each, and OK exits through the model.
		[Fact]
		public void ContentInstallerListsBothPackages()
		{
			Set("ContentManagerModel.InstallContent", "4096");
			string screen = RunInstaller("a.package", "b.package");
			Assert.Contains("Text 0x614E590 \"a.package: Ui/Caption/Install:Success\"", screen);
			Assert.Contains("Text 0x614E591 \"b.package: Ui/Caption/Install:Success\"", screen);
			Assert.Contains("Button 0x615DAC1 \"OK\"\n", screen);
		}

		// With no package file the installer says so and installs nothing.
		[Fact]
		public void ContentInstallerWithoutPackagesSaysSo()
		{
			int installs = Count("ContentManagerModel.InstallContent(");
			Assert.Contains("Text 0x614E590 \"Ui/Caption/Install:NoPackagesInstall\"", RunInstaller());
			Assert.Equal(installs, Count("ContentManagerModel.InstallContent("));
		}
	}
}
