using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Sims3.Game;
using Sims3.SimIFace;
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

		private static string Last(string call)
		{
			return Calls().Last(c => c.StartsWith(call));
		}

		// Gives the game's answers ("Name=Value"), brings live mode up, runs the body, then removes the
		// answers and leaves live mode.
		private static void InLiveMode(string[] answers, Action<string> body)
		{
			foreach (string answer in answers)
			{
				GameStandIn.Set(answer.Substring(0, answer.IndexOf('=')), answer.Substring(answer.IndexOf('=') + 1));
			}
			try
			{
				Host.Enter(Responder.GameSubState.LiveMode, 0);
				body(Host.Frames(Host.kFramesPerCommand));
			}
			finally
			{
				foreach (string answer in answers)
				{
					GameStandIn.Answers.Remove(answer.Substring(0, answer.IndexOf('=')));
				}
				// A prompt the body left up is cancelled.
				for (int i = 0; i < 3 && UIManager.GetModalWindow() != null; i++)
				{
					Host.Execute("trigger 0x042B0001");
				}
				Host.Enter(Responder.GameSubState.None, 0);
				Host.NativeUI.SetCursorPosition(new Vector2(-1f, -1f));
				Assert.DoesNotContain("Puck", Host.Frames(Host.kFramesPerCommand));
			}
		}

		// The HUD comes up; the puck's Build button asks the game for build mode, and the time
		// control's buttons set the game speed.
		[Fact]
		public void HudComesUpAndItsPuckAndTimeControlReachTheGame()
		{
			InLiveMode(new[] { "HudModel.CanEnableBuildBuy=true" }, screen =>
			{
				Assert.Contains("Puck 0x0", screen);
				Assert.Contains("Navigation 0x0", screen);
				int builds = Count("HudModel.TransitionToBuildMode(");
				Host.Execute("click 0x8FEFFA02");
				Assert.Equal(builds + 1, Count("HudModel.TransitionToBuildMode("));
				Host.Execute("click 0x47E97A01");
				Assert.Equal("HudModel.CurrentGameSpeed = Paused", Last("HudModel.CurrentGameSpeed = "));
				Host.Execute("click 0x47E97A04");
				Assert.Equal("HudModel.CurrentGameSpeed = Triple", Last("HudModel.CurrentGameSpeed = "));
			});
			GameStandIn.Answers.Remove("HudModel.CurrentGameSpeed");
		}

		// A puck whose game refuses build and buy keeps those buttons off: a click asks nothing.
		[Fact]
		public void PuckWithoutBuildBuyAsksNothing()
		{
			InLiveMode(new[] { "HudModel.CanEnableBuildBuy=false" }, screen =>
			{
				Assert.Contains("Button 0x8FEFFA02 \"Build\" [disabled]", screen);
				int builds = Count("HudModel.TransitionToBuildMode(");
				Assert.Contains("Nothing took 0x8FEFFA02", Host.Execute("click 0x8FEFFA02"));
				Assert.Equal(builds, Count("HudModel.TransitionToBuildMode("));
			});
		}

		// The puck's options menu lists the game menu; picking Save saves the game.
		[Fact]
		public void PuckOptionsMenuSavesTheGame()
		{
			InLiveMode(new string[0], screen =>
			{
				screen = Host.Execute("click 0x8FEFFA16");
				Assert.Matches("Text 0x2 \"Ui/Caption/Options:Save\"\n(.*\n)*.*Text 0x2 \"Ui/Caption/Options:QuitToWindowsAndSave\"", screen);
				int saves = Count("OptionsModel.SaveGame(True)");
				screen = Host.Execute("pick 0x3960c001 0");
				Assert.Equal(saves + 1, Count("OptionsModel.SaveGame(True)"));
				Assert.DoesNotContain("0x3960C001", screen);
			});
		}

		// A household of two in the skewer: pressing the second selects it; an interaction queue
		// of two: releasing the second cancels it.
		[Fact]
		public void SkewerSelectsTheSimAndTheQueueCancelsTheInteractionClicked()
		{
			InLiveMode(new[]
			{
				"HudModel.GetHouseholdHumanSims=2", "HudModel.GetHouseholdHumanSims.1.mGuid=11", "HudModel.GetHouseholdHumanSims.2.mGuid=12", "HudModel.SelectSim=true",
				"HudModel.GetInteractionList=2", "HudModel.GetInteractionList.1.Id=101", "HudModel.GetInteractionList.1.GroupId=1",
				"HudModel.GetInteractionList.2.Id=102", "HudModel.GetInteractionList.2.GroupId=2", "HudModel.IsInteractionCancellableByPlayer=true"
			}, screen =>
			{
				Host.Execute("mouse 0xF6FDA502/3 down");
				Assert.Equal("HudModel.SelectSim(000000000000000C) => true", Last("HudModel.SelectSim("));
				Host.Execute("mouse 0x04F67D00 up 150 30");
				Assert.Equal("HudModel.CancelInteraction(102)", Last("HudModel.CancelInteraction("));
			});
		}

		// The pie menu shows the two items of the tree it is given, and picking the second tells
		// the game which.
		[Fact]
		public void PieMenuShowsItsItemsAndReportsThePick()
		{
			InLiveMode(new[] { "Tree.mRoot.mChildren=2", "Tree.mRoot.mChildren.1.mName=Eat", "Tree.mRoot.mChildren.2.mName=Sleep", "Tree.mRoot.mChildren.2.mListObjs=null" }, screen =>
			{
				screen = Host.Execute("call Sims3.UI.Hud.PieMenu.Show Tree Tree.Position");
				Assert.Matches("Window 0x8ED0D610\\n *Text 0x1 \"Eat\"", screen);
				Assert.Matches("Window 0x8ED0D616\\n *Text 0x1 \"Sleep\"", screen);
				screen = Host.Execute("mouse 0x8ED0D616 up");
				Assert.Contains("PieMenu.MenuItemSelected => Sleep", screen);
				Assert.DoesNotContain("\"Eat\"", screen);
			});
		}

		// The clock speed strip comes up, shows itself for the model it is given, and its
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
				Assert.Equal("ClockSpeedModel.CurrentGameSpeed = Triple", Last("ClockSpeedModel.CurrentGameSpeed = "));
			}
			finally
			{
				Assert.DoesNotContain("SimClockSpeedUi 0x0", Host.Execute("call Sims3.UI.SimClockSpeedUi.Unload"));
			}
		}

		// A click in the world asks the engine what lies under the cursor and hands the game
		// that pick; with the pie menu open, the click only closes it; after a script leaves map
		// view for the full HUD, it is handed to the game again.
		[Fact]
		public void SceneClickHandsTheGameThePick()
		{
			InLiveMode(new[]
			{
				"UIManager.GetPickInfo.objectId=42", "UIManager.GetPickInfo.objectType=2", "UIManager.GetPickInfo.worldPos.x=3",
				"Tree.mRoot.mChildren=1", "Tree.mRoot.mChildren.1.mName=Eat"
			}, screen =>
			{
				Host.Execute("mouse 0x34B248B down 100 120");
				Host.Execute("mouse 0x34B248B up 100 120");
				Assert.StartsWith("HudModel.ForwardGameplayClickEvent({mX=100, mY=120, mObjectId=42, mObjectType=Object, mWorldPos=(3, 0, 0),", Last("HudModel.ForwardGameplayClickEvent("));
				int clicks = Count("HudModel.ForwardGameplayClickEvent(");
				Assert.Contains("\"Eat\"", Host.Execute("call Sims3.UI.Hud.PieMenu.Show Tree Tree.Position"));
				Assert.DoesNotContain("\"Eat\"", Host.Execute("mouse 0x34B248B up"));
				Assert.Equal(clicks, Count("HudModel.ForwardGameplayClickEvent("));
				Host.Execute("call Sims3.SimIFace.CameraController.EnableMapViewMode");
				Host.Execute("call Sims3.UI.Hud.HudController.ForceShowFullHud");
				Host.Execute("mouse 0x34B248B up 100 120");
				Host.Execute("call Sims3.SimIFace.CameraController.DisableMapViewMode");
				Assert.Equal(clicks + 1, Count("HudModel.ForwardGameplayClickEvent("));
			});
		}

		// Two map tags come up through the model's event, each in the map tag layer, on its
		// object; a right click on the rabbit hole's tag focuses the camera on it, on the sim's on its
		// place (the top middle of the bounds the engine gives); a tag removed through the model goes.
		[Fact]
		public void MapTagsComeAndGoAndFocusTheCamera()
		{
			InLiveMode(new[]
			{
				"MapTagsModel.GetAdditionalRabbitHoleIconKeys=null", "Sim.TagType=NPCSim", "Sim.AlwaysShow=true", "Sim.IsActive=true", "Sim.ObjectGuid=21",
				"Hole.TagType=RabbitHole", "Hole.AlwaysShow=true", "Hole.IsActive=true", "Hole.ObjectGuid=31",
				"UIManager.GetMapTagInfo.bbMin.x=2", "UIManager.GetMapTagInfo.bbMax.x=4", "UIManager.GetMapTagInfo.bbMax.y=4", "UIManager.GetMapTagInfo.bbMax.z=6"
			}, screen =>
			{
				Host.Execute("raise MapTagsModel.MapTagAdded Sim");
				screen = Host.Execute("raise MapTagsModel.MapTagAdded Hole");
				Assert.Contains("MapTagWin 0x0 [on 0000000000000015]", screen);
				Assert.Contains("MapTagWin 0x0 [on 000000000000001F]", screen);
				Host.Execute("mouse 0x10 rightup");
				Assert.Equal("CameraModel.FocusOnRabbithole(000000000000001F)", Last("CameraModel.Focus"));
				screen = Host.Execute("raise MapTagsModel.MapTagRemoved Hole");
				Assert.Single(Regex.Matches(screen, "MapTagWin 0x0"));
				Host.Execute("mouse 0x10 rightup");
				Assert.StartsWith("CameraModel.FocusOnGivenPosition((3, 4, 3), ", Last("CameraModel.Focus"));
				// A left click asks the tag alone, and moves no camera.
				int focuses = Count("CameraModel.Focus");
				int clicks = Count("Sim.ClickedOn(");
				Host.Execute("mouse 0x10 up");
				Assert.Equal(focuses, Count("CameraModel.Focus"));
				Assert.Equal(clicks + 1, Count("Sim.ClickedOn("));
			});
		}
		// The puck's map view button asks the game's camera; once the camera is in map view, the
		// filter comes up, a sim's tag and a venue's show under the filter All, and choosing public
		// spaces in the filter list hides the sim's; leaving map view takes the filter down.
		[Fact]
		public void MapViewFilterHidesTheOtherKindOfTag()
		{
			InLiveMode(new[]
			{
				"MapTagsModel.GetAdditionalRabbitHoleIconKeys=null", "UIManager.CullMapTagByPosition=true",
				"Sim.TagType=NPCSim", "Sim.IsActive=true", "Sim.ObjectGuid=21", "Sim.FilterType=FriendsHomes",
				"Venue.TagType=Venue", "Venue.IsActive=true", "Venue.ObjectGuid=31", "Venue.FilterType=PublicSpacesAndActivities"
			}, screen =>
			{
				try
				{
					int toggles = Count("CameraModel.ToggleMapView()");
					Host.Execute("click 0x8FEFFB08");
					Assert.Equal(toggles + 1, Count("CameraModel.ToggleMapView()"));
					Assert.Contains("MapViewController 0x0", Host.Execute("call Sims3.SimIFace.CameraController.EnableMapViewMode"));
					Host.Execute("raise MapTagsModel.MapTagAdded Sim");
					screen = Host.Execute("raise MapTagsModel.MapTagAdded Venue");
					Assert.Contains("MapTagWin 0x0 [on 0000000000000015]", screen);
					Assert.Contains("MapTagWin 0x0 [on 000000000000001F]", screen);
					screen = Host.Execute("click 0x6BD2001");
					Assert.Matches("ItemGrid 0x6BD2002\n *Grid 0x6000002\n( *Button 0x0 .*\n){8}", screen);
					screen = Host.Execute("pick 0x6BD2002 3");
					Assert.Contains("Text 0x6BD2003 \"0xF434B66180B5E172\"", screen);
					Assert.DoesNotContain("[on 0000000000000015]", screen);
					Assert.Contains("MapTagWin 0x0 [on 000000000000001F]", screen);
				}
				finally
				{
					Assert.DoesNotContain("MapViewController", Host.Execute("call Sims3.SimIFace.CameraController.DisableMapViewMode"));
					Host.Execute("call Sims3.UI.Hud.MapViewController.ResetFilterOnShutdown");
				}
			});
		}
		// The Skills tab shows the skills panel with a row for each of two skills; clicking
		// the second opens the skill journal on it, with a tab for each; OK closes the journal;
		// the panel's close button closes the panel.
		[Fact]
		public void SkillsTabOpensTheJournalOnTheSkillClicked()
		{
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.SkillPanelEntries=2", "HudModel.SkillPanelEntries.1.Name=Logic", "HudModel.SkillPanelEntries.2.Name=Juggling",
				"HudModel.SkillJournalEntries=2", "HudModel.SkillJournalEntries.1.Name=Logic", "HudModel.SkillJournalEntries.2.Name=Juggling"
			}, screen =>
			{
				screen = Host.Execute("click 0x1BA48C03");
				Assert.Equal(2, Regex.Matches(screen, "Button 0x64A80A9\\n").Count);
				screen = Host.Execute("click 105545897");
				Assert.Contains("Text 0x5EF6BD4 \"Ui/Caption/HUD/SkillJournal:SkillsName (Ann)\"", screen);
				Assert.Contains("Text 0x5EF6BD5 \"Juggling\"", screen);
				Assert.Equal(2, Regex.Matches(screen, "SkewerTabControl").Count);
				Assert.DoesNotContain("0x5EF6BD5", Host.Execute("click 99576785"));
				Assert.DoesNotContain("SkillsPanel", Host.Execute("click 0x1F9FA501"));
				Assert.Equal(Hud.InfoState.None, Hud.HudController.InfoState);
			});
		}
		// The Opportunities tab shows the sim's two adventure opportunities; a right click on
		// the second asks first, and accepting the warning cancels that one.
		[Fact]
		public void OpportunityCancelledAfterTheWarning()
		{
			string data = "OpportunityTrackerModel.GetOpportunity.opportunity.";
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", "OpportunityTrackerModel.GetOpportunity=true",
				data + "1.mGuid=71", data + "1.mName=Fish", data + "1.mIsAdventure=true", data + "1.mProgressText=1", data + "1.mProgressText.1=Catch one", data + "1.mDeadline=Today",
				data + "2.mGuid=72", data + "2.mName=Dig", data + "2.mIsAdventure=true", data + "2.mDeadline=Soon"
			}, screen =>
			{
				screen = Host.Execute("click 0x1BA48C07");
				Assert.Contains("Text 0x6EF61B0 \"Fish\"", screen);
				Assert.Contains("Text 0x6EF61B1 \"Catch one\nToday\"", screen);
				int cancels = Count("OpportunityTrackerModel.CancelOpportunity(");
				screen = Host.Execute("mouse 0x06EF61C1 rightdown");
				Assert.Contains("Text 0x1 \"Ui/Caption/EP01/Opportunities:CancelOpportunityWarning\"", screen);
				Assert.Equal(cancels, Count("OpportunityTrackerModel.CancelOpportunity("));
				Host.Execute("click 2");
				Assert.Equal("OpportunityTrackerModel.CancelOpportunity(72, True)", Last("OpportunityTrackerModel.CancelOpportunity("));
			});
		}
		// A family: Ann with two parents, Bob and Cat, and two children, Dan and Eve, each sim and
		// genealogy the other's.
		private static readonly string[] kFamily =
		{
			"HudModel.GetSimDescription=Me", "Me.FullName=Ann", "Me.CASGenealogy=MeG", "MeG.IMiniSimDescription=Me", "MeG.ISpouse=null",
			"MeG.IParents=2", "MeG.IParents.1=DadG", "MeG.IParents.2=MomG", "MeG.IChildren=2", "MeG.IChildren.1=KidG1", "MeG.IChildren.2=KidG2",
			"DadG.IMiniSimDescription=Dad", "Dad.FullName=Bob", "Dad.CASGenealogy=DadG", "DadG.ISpouse=MomG", "DadG.IChildren=1", "DadG.IChildren.1=MeG",
			"MomG.IMiniSimDescription=Mom", "Mom.FullName=Cat", "Mom.CASGenealogy=MomG", "MomG.ISpouse=DadG", "MomG.IChildren=1", "MomG.IChildren.1=MeG",
			"KidG1.IMiniSimDescription=Kid1", "Kid1.FullName=Dan", "Kid1.CASGenealogy=KidG1", "KidG1.ISpouse=null", "KidG1.IParents=1", "KidG1.IParents.1=MeG",
			"KidG2.IMiniSimDescription=Kid2", "Kid2.FullName=Eve", "Kid2.CASGenealogy=KidG2", "KidG2.ISpouse=null", "KidG2.IParents=1", "KidG2.IParents.1=MeG",
			"HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.GetCurrentSimInfo.OccultInfo.OccultType=None",
			"HudModel.SimUniversityGraduateTrait=null", "HudModel.SimSocialGroupTrait=null", "HudModel.SimTraits=2",
			"HudModel.SimTraits.1.TraitNameInfo=Brave", "HudModel.SimTraits.2.TraitNameInfo=Kind"
		};

		// The Simology tab shows the sim's name and two traits; its family tree button
		// shows the tree of the sim the game describes, parents and children; clicking a child
		// re-centres the tree on that child; OK closes it.
		[Fact]
		public void SimologyShowsTheSimAndItsFamilyTree()
		{
			InLiveMode(kFamily, screen =>
			{
				screen = Host.Execute("click 0x1BA48C01");
				Assert.Contains("Text 0xEF984401 \"Ann\"", screen);
				Assert.Matches("Text 0x2 \"Brave\"(.*\n)*.*Text 0x2 \"Kind\"", screen);
				screen = Host.Execute("click 0xEF984410");
				Assert.Contains("Text 0x6930700 \"Ann\"", screen);
				Assert.Equal(5, Regex.Matches(screen, "FamilyTreeThumb").Count);
				WindowBase thumbs = UIManager.GetUITopWindow().GetChildByID(0x6930703, true);
				for (uint i = 0; thumbs.GetChildByIndex(i) != null; i++)
				{
					WindowBase thumb = thumbs.GetChildByIndex(i);
					if (thumb is FamilyTreeThumb && thumb.TooltipText == "Dan")
					{
						Vector2 center = thumb.WindowToScreen(new Vector2(thumb.Area.Width / 2f, thumb.Area.Height / 2f));
						screen = Host.Execute("click 0 " + center.x + " " + center.y);
						break;
					}
				}
				Assert.Contains("Text 0x6930700 \"Dan\"", screen);
				Assert.DoesNotContain("0x6930700", Host.Execute("click 0x6930702"));
			});
		}
		// The Relationships tab lists the sim's two relationships, each with its relationship
		// name.
		[Fact]
		public void RelationshipsTabListsTheRelationships()
		{
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.CurrentRelationships=2",
				"HudModel.CurrentRelationships.1.Key=Bob", "HudModel.CurrentRelationships.1.Type=kFriend", "HudModel.CurrentRelationships.1.CurrentLTRNameLocalized=Friend", "HudModel.CurrentRelationships.1.Value=40",
				"HudModel.CurrentRelationships.2.Key=Cat", "HudModel.CurrentRelationships.2.Type=kFriend", "HudModel.CurrentRelationships.2.CurrentLTRNameLocalized=Enemy", "HudModel.CurrentRelationships.2.Value=-60"
			}, screen =>
			{
				screen = Host.Execute("click 0x1BA48C05");
				Assert.Matches("RelationshipsPanel 0x0\\n(.*\\n)*.*Text 0x3 \"Friend\"\\n(.*\\n)*.*Text 0x3 \"Enemy\"", screen);
			});
		}
		// The Coworkers filter lists the coworker and not the relative.
		[Fact]
		public void RelationshipsCoworkersFilterListsOnlyCoworkers()
		{
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.CurrentRelationships=2",
				"HudModel.CurrentRelationships.1.Key=Bob", "HudModel.CurrentRelationships.1.Type=kCoworker", "HudModel.CurrentRelationships.1.CurrentLTRNameLocalized=Colleague",
				"HudModel.CurrentRelationships.2.Key=Cat", "HudModel.CurrentRelationships.2.Type=kRelative", "HudModel.CurrentRelationships.2.CurrentLTRNameLocalized=Sister"
			}, screen =>
			{
				Host.Execute("click 0x1BA48C05");
				screen = Host.Execute("click 0x968B4508");
				Assert.Contains("Text 0x3 \"Colleague\"", screen);
				Assert.DoesNotContain("Sister", screen);
			});
		}
		// The celebrity journal shows the sim's name and the two statistics the game tracks;
		// OK closes it.
		[Fact]
		public void CelebrityJournalShowsTheTrackedStats()
		{
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.GetCurrentSimInfo.mCelebrityLevel=2", "HudModel.CelebrityJournalEntry.TrackedStats=2",
				"HudModel.CelebrityJournalEntry.TrackedStats.1.Description=Autographs", "HudModel.CelebrityJournalEntry.TrackedStats.2.Description=Parties"
			}, screen =>
			{
				screen = Host.Execute("call Sims3.UI.Hud.CelebrityJournalDialog.Show");
				Assert.Contains("Text 0x5EF6BD4 \"Ui/Caption/HUD/CelebrityJournal:DialogTitle (Ann)\"", screen);
				Assert.Contains("Text 0x5EF6BE2 \"Autographs\nParties\"", screen);
				Assert.Contains("CelebrityJournalDialog.Show => done", Host.Execute("click 0x5EF6BD1"));
			});
		}

		// The life event snapshot shows the picture it is given until it is clicked.
		[Fact]
		public void LifeEventSnapshotClosesWhenClicked()
		{
			string screen = Host.Execute("call Sims3.UI.Dialogs.LifeEventSnapshotDialog.Show Snap");
			Assert.Contains("Text 0xB344A50 \"Click to close\"", screen);
			screen = Host.Execute("mouse 0xB342480 up");
			Assert.Contains("LifeEventSnapshotDialog.Show => done", screen);
			Assert.DoesNotContain("0xB344A50", screen);
		}
		// The lifetime rewards tab shows the sim's points to spend and its total.
		[Fact]
		public void RewardsTabShowsTheLifetimePoints()
		{
			InLiveMode(new[] { "HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.CurrentLifetimePoints=2500", "HudModel.TotalLifetimePoints=9000" }, screen =>
			{
				screen = Host.Execute("click 0x1BA48C04");
				Assert.Contains("Text 0x2FA51C05 \"2,500\"", screen);
				Assert.Contains("Text 0x2FA51C06 \"9,000\"", screen);
			});
		}
		// Of two lifetime rewards, the one the points cover is bought through the model; the
		// one they don't cover is greyed and cannot be accepted.
		[Fact]
		public void RewardShopBuysOnlyWhatThePointsCover()
		{
			string rewards = "HudModel.AllAvailableRewardTraits";
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.CurrentLifetimePoints=2500", "HudModel.AddRewardTraits=AddWithoutAnimation", rewards + "=1", rewards + ".1=2",
				rewards + ".1.1.Name=Steel", rewards + ".1.1.Price=5000", rewards + ".1.2.Name=Aqua", rewards + ".1.2.Price=500"
			}, screen =>
			{
				Host.Execute("click 0x1BA48C04");
				screen = Host.Execute("click 0x2FA51C07");
				Assert.Matches("Text 0x0 \"Aqua\"\n(.*\n)*.*Text 0x1 \"500\"\n(.*\n)*.*Text 0x0 \"Steel\"\n(.*\n)*.*Text 0x1 \"5,000\"", screen);
				Assert.Contains("Button 0x3E4E822 \"Accept\" [disabled]", Host.Execute("pick 0x3E4E810 2"));
				Assert.DoesNotContain("\"Accept\" [disabled]", Host.Execute("pick 0x3E4E810 0"));
				int buys = Count("HudModel.AddRewardTraits(");
				screen = Host.Execute("click 0x3E4E822");
				Assert.Equal(buys + 1, Count("HudModel.AddRewardTraits("));
				Assert.Equal("HudModel.AddRewardTraits(" + rewards + ".1.2, 500) => AddWithoutAnimation", Last("HudModel.AddRewardTraits("));
				Assert.Equal("HudModel.CurrentLifetimePoints = 2000", Last("HudModel.CurrentLifetimePoints = "));
				Assert.DoesNotContain("0x3E4E810", screen);
				// The game tells of the points spent; the panel shows what the model answers now.
				Assert.Contains("Text 0x2FA51C05 \"2,000\"", Host.Execute("raise HudModel.LifetimePointsChanged"));
			});
		}

		// The collection journal opens on its stats; a collection's tab lists the two
		// collectables the game gives, with their rarity and count.
		[Fact]
		public void CollectionJournalListsTheCollectables()
		{
			string info = "HudModel.GetCollectingInfo";
			InLiveMode(new[]
			{
				info + "=2", info + ".1.name=Iron", info + ".1.rarity=Common", info + ".1.numCollected=3", info + ".1.gameVersion=BaseGame",
				info + ".2.name=Gold", info + ".2.rarity=Rare", info + ".2.numCollected=1", info + ".2.gameVersion=BaseGame"
			}, screen =>
			{
				screen = Host.Execute("call Sims3.UI.Hud.CollectionJournalDialog.Show");
				Assert.Contains("Text 0xDCDCF50 \"UI/Caption/CollectionJournal:HeaderStats\"", screen);
				// The tabs overlap; only the first (Flora) lies under x 38.
				screen = Host.Execute("click 0x5EF6BD6/0x5C27460 38 60");
				Assert.Equal("HudModel.GetCollectingInfo(Flora) => 2", Last("HudModel.GetCollectingInfo("));
				Assert.Matches("Text 0x0 \"Iron\"\n(.*\n)*.*Text 0x1 \"Common\"\n(.*\n)*.*Text 0x1 \"3\"\n(.*\n)*.*Text 0x0 \"Gold\"\n(.*\n)*.*Text 0x1 \"Rare\"\n(.*\n)*.*Text 0x1 \"1\"", screen);
				Assert.Contains("CollectionJournalDialog.Show => done", Host.Execute("click 0x5EF6BD1"));
			});
		}

		// The adventure journal offers a page for each of the two places the game gives, and
		// shows the sim's adventure there; a place's button shows that place's page with its visa text.
		[Fact]
		public void AdventureJournalShowsThePlacesAndTheAdventure()
		{
			string pages = "HudModel.AdventureJournalAboutPages", opp = "OpportunityTrackerModel.GetOpportunity.opportunity";
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", pages + "=2", pages + ".1.ButtonText=Egypt", pages + ".1.VisaText=Visa", pages + ".2.ButtonText=China", pages + ".2.OpportunityIndex=1",
				"OpportunityTrackerModel.GetOpportunity=true", opp + ".mName=Tomb", opp + ".mDescription=Dig", opp + ".mProgressText=1", opp + ".mProgressText.1=Half",
				"HudModel.AdventureJournalRelicPageInfo.LifetimeOpportunities=2"
			}, screen =>
			{
				screen = Host.Execute("call Sims3.UI.Hud.AdventureJournalDialog.Show");
				Assert.Matches("Button 0x8755A23 \"Egypt\"\n *Button 0x8755A24 \"China\"", screen);
				Assert.Matches("Text 0x0 \"Tomb\"\n *Text 0x2 \"Dig\n\nHalf\"", screen);
				Assert.Contains("TextEdit 0x8757A27 \"Visa\"", Host.Execute("click 0x8755A23"));
				// The journal opens next time on the page left open: the adventures.
				Host.Execute("click 141908512");
				Assert.Contains("AdventureJournalDialog.Show => done", Host.Execute("click 141904416"));
			});
		}

		// The time almanac opens on the town's futures; its statue tab lists the two time
		// statues the game gives and describes the first listed; Close ends it.
		[Fact]
		public void TimeAlmanacListsTheStatues()
		{
			InLiveMode(new[]
			{
				"Effects.IsUtopiaWorldActive=false", "Statues=2", "Statues.1.GetStatueName=Liberty", "Statues.2.GetStatueName=Colossus"
			}, screen =>
			{
				screen = Host.Execute("call Sims3.UI.Dialogs.TimeAlmanacDialog.Show 5 Effects null Statues");
				Assert.Contains("Text 0xFC96C10 \"Ui/Dialog/TimeAlmanac:EventActive\"", screen);
				screen = Host.Execute("click 0x3000/0x5C27460");
				Assert.Matches("Text 0x0 \"Colossus\"\n(.*\n)*.*Text 0x0 \"Liberty\"", screen);
				Assert.Contains("Text 0xF7BF250 \"Colossus\"", screen);
				Assert.Contains("TimeAlmanacDialog.Show => DoNothing", Host.Execute("click 0x0C219374"));
			});
		}

		// The hand tool in the world: an object the game refuses to let go is not picked up; one
		// it allows is picked up when dragged, and dropped on another object where the game allows it.
		[Fact]
		public void LiveDragPicksUpWhatTheGameAllowsAndDropsItOnAnObject()
		{
			InLiveMode(new[]
			{
				"UIManager.GetPickInfo.objectId=42", "UIManager.GetPickInfo.objectType=2", "LiveDragHelperModel.HandToolGetObjectToAttach=42",
				"LiveDragHelperModel.HandToolCanPickupObject=false", "LiveDragHelperModel.PickCurrentlyOnActiveLot=true", "LiveDragHelperModel.HandToolCanDropOnObject=true"
			}, screen =>
			{
				try
				{
					int pickups = Count("LiveDragHelperModel.AddObjectToWorld(");
					Host.Execute("mouse 0x34B248B down 100 100");
					Host.Execute("mouse 0x34B248B move 200 200");
					Host.Execute("mouse 0x34B248B up 200 200");
					Assert.Equal(pickups, Count("LiveDragHelperModel.AddObjectToWorld("));
					GameStandIn.Set("LiveDragHelperModel.HandToolCanPickupObject", true);
					Host.Execute("mouse 0x34B248B down 100 100");
					Host.Execute("mouse 0x34B248B move 200 200");
					Assert.Equal("LiveDragHelperModel.AddObjectToWorld(000000000000002A)", Last("LiveDragHelperModel.AddObjectToWorld("));
					GameStandIn.Set("UIManager.GetPickInfo.objectId", "43");
					Host.Execute("mouse 0x34B248B move 300 300");
					Host.Execute("mouse 0x34B248B up 300 300");
					Assert.Equal("LiveDragHelperModel.HandToolDropOnObject(000000000000002B)", Last("LiveDragHelperModel.HandToolDropOnObject("));
				}
				finally
				{
					GameStandIn.Answers.Remove("LiveDragHelperModel.HandToolCanPickupObject");
					EndDrag();
				}
			});
		}

		// The object the game has not taken out of the hand stays in the drag; dropped where nothing
		// takes it, the drag ends and the hand lets go.
		private static void EndDrag()
		{
			GameStandIn.Set("LiveDragHelperModel.PickCurrentlyOnActiveLot", false);
			Host.Execute("mouse 0x34B248B move 310 310");
			Host.Execute("mouse 0x34B248B up 310 310");
			Assert.Equal(0u, Host.NativeUI.GetCaptureTarget(0));
		}

		// The object picked up is offered to the game for placing only where the hand tool
		// reports a valid spot: where it reports none the drop is refused unasked, and the drag ends
		// with the object put back; where it reports one the game is asked and the drop taken: the
		// hand tool drops it and lets go, so it is picked up again after.
		[Fact]
		public void LiveDragPlacesOnlyWhereTheHandToolFindsRoom()
		{
			List<string> edits = new List<string>();
			World.HandToolEventHandler edited = (sender, args) => edits.Add(((World.HandToolEditEventArgs)args).EditType + " " + args.ObjectId);
			World.OnHandToolEditCallback += edited;
			InLiveMode(new[]
			{
				"UIManager.GetPickInfo.objectId=42", "UIManager.GetPickInfo.objectType=2", "LiveDragHelperModel.HandToolGetObjectToAttach=42",
				"LiveDragHelperModel.HandToolCanPickupObject=true", "LiveDragHelperModel.PickCurrentlyOnActiveLot=true", "LiveDragHelperModel.HandToolCanPlace=true",
				"World.HandToolPlacementValid=false"
			}, screen =>
			{
				try
				{
					int asks = Count("LiveDragHelperModel.HandToolCanPlace(");
					int pickups = Count("LiveDragHelperModel.AddObjectToWorld(");
					Host.Execute("mouse 0x34B248B down 100 100");
					Host.Execute("mouse 0x34B248B move 200 200");
					Host.Execute("mouse 0x34B248B up 200 200");
					Assert.Equal(pickups + 1, Count("LiveDragHelperModel.AddObjectToWorld("));
					Assert.Equal(asks, Count("LiveDragHelperModel.HandToolCanPlace("));
					Assert.Empty(edits);
					GameStandIn.Set("World.HandToolPlacementValid", true);
					Host.Execute("mouse 0x34B248B down 100 100");
					Host.Execute("mouse 0x34B248B move 200 200");
					Host.Execute("mouse 0x34B248B up 200 200");
					Assert.Equal("LiveDragHelperModel.HandToolCanPlace(000000000000002A, False) => true", Last("LiveDragHelperModel.HandToolCanPlace("));
					Assert.Equal(new[] { "kEditType_Default 000000000000002A" }, edits);
					Host.Execute("mouse 0x34B248B down 100 100");
					Host.Execute("mouse 0x34B248B move 200 200");
					Assert.Equal(pickups + 3, Count("LiveDragHelperModel.AddObjectToWorld("));
				}
				finally
				{
					World.OnHandToolEditCallback -= edited;
					GameStandIn.Answers.Remove("World.HandToolPlacementValid");
					EndDrag();
				}
			});
		}
		// A life event shows its name, description and age as the game words them for the sim;
		// OK keeps it.
		[Fact]
		public void LifeEventShowsTheMemory()
		{
			InLiveMode(new[] { "Event.GetLocalizedName=Wedding", "Event.GetLocalizedDescription=Ann married Bob", "Event.GetLocalizedAge=Adult" }, screen =>
			{
				screen = Host.Execute("call Sims3.UI.Dialogs.LifeEventDialog.Show Event false");
				Assert.Contains("TextEdit 0xAE15650 \"Wedding\"", screen);
				Assert.Contains("TextEdit 0xAE15630 \"Ann married Bob\"", screen);
				Assert.Contains("Text 0xAE15640 \"Adult\"", screen);
				Assert.Contains("LifeEventDialog.Show => True", Host.Execute("click 2"));
			});
		}
		// Points at a control until the tooltip layer shows the text, as the tooltip manager
		// brings it up after its delay; then takes the pointer away.
		internal static string Hover(string id, string text)
		{
			string screen = Host.Execute("mouse " + id + " move");
			System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
			while (!screen.Contains(text) && waited.ElapsedMilliseconds < 5000)
			{
				System.Threading.Thread.Sleep(50);
				screen = Host.Frames(1);
			}
			Host.NativeUI.SetCursorPosition(new Vector2(-1f, -1f));
			Host.Frames(Host.kFramesPerCommand);
			return screen;
		}

		// Over a pet to adopt, its tooltip lists its two traits under a header, and grows by those
		// three rows below the divider (at 90, with 20 below the rows).
		[Fact]
		public void PetTooltipGrowsByItsTraitRows()
		{
			string traits = "HudModel.GetAdoptPetTraits";
			InLiveMode(new[]
			{
				"ClockSpeedModel.CurrentGameSpeed=Normal", "Pets=1", "Pets.1.Key=Cat", "Pets.1=1", "Pets.1.1.FirstName=Kit",
				traits + "=2", traits + ".1.TraitNameInfo=Lazy", traits + ".2.TraitNameInfo=Friendly"
			}, screen =>
			{
				Host.Execute("call Sims3.UI.Hud.PetAdoptionDialog.Show Pets true");
				Assert.Contains("\"Friendly\"", Hover("3", "Friendly"));
				float height = UIManager.GetUITopWindow().GetChildByID(0xBDFC4D0, true).Parent.Area.Height;
				Assert.Contains("PetAdoptionDialog.Show => null", Host.Execute("click 0xBDB9FA0"));
				Assert.Equal(170f, height);
			});
		}

		// The sim display names the selected sim over its portrait, and its mood over the mood
		// meter.
		[Fact]
		public void SimDisplayNamesTheSimAndItsMood()
		{
			InLiveMode(new[] { "HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.GetCurrentSimInfo.mCelebrityLevel=0", "HudModel.GetCurrentSimInfo.mActualMoodFlavor=3" }, screen =>
			{
				Assert.Matches("Window 0x372D508\\n(.*\\n)*? *Text 0x\\w+ \"Ann\"", Hover("116766721", "\"Ann\""));
				Assert.Matches("Window 0x372D508\\n(.*\\n)*? *Text 0x\\w+ \"Ui/Tooltip/HUD/SimDisplay:MoodFlavor3\"", Hover("116766784", "MoodFlavor3"));
			});
		}
		// The Motives tab shows the six motives; each bar fills as far as the game's value
		// lies between the motive's bounds.
		[Fact]
		public void MotivesTabFillsTheBarsFromTheValues()
		{
			string info = "HudModel.GetCurrentSimInfo.";
			InLiveMode(new[]
			{
				info + "mName=Ann", info + "OccultInfo.OccultType=None", info + "mBuffs=0", info + "mMotives=6", info + "mMotives.1.mValue=50", info + "mMotives.2.mValue=-50",
				"HudModel.MotiveValueMins=6", "HudModel.MotiveValueMaxs=6", "HudModel.MotiveValueMins.1=-100", "HudModel.MotiveValueMaxs.1=100",
				"HudModel.MotiveValueMins.2=-100", "HudModel.MotiveValueMaxs.2=100"
			}, screen =>
			{
				screen = Host.Execute("click 0x1BA48C08");
				Assert.Matches("MotivesPanel 0x0\\n(.*\\n)*.*Text 0x6FE0000 \"Hunger\"(.*\\n)*.*Text 0x6FE0000 \"Fun\"", screen);
				screen = Host.Execute("raise HudModel.SimChanged 11");
				Assert.Matches("Window 0x6FDDE00\\n(.*\\n)*? *Window 0x6FDDF03 \\[filled 75%\\]\\n *Window 0x6FDDE01\\n(.*\\n)*? *Window 0x6FDDF03 \\[filled 25%\\]", screen);
			});
		}
		// The Career tab shows the sim's job and its pay; the school button there shows its school;
		// a household change that leaves no sim selected closes the panel.
		[Fact]
		public void CareerTabShowsTheJobAndTheSchool()
		{
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", "HudModel.CurrentOccupation.CurLevelJobTitle=Intern", "HudModel.CurrentOccupation.PayPerHourOrStipend=20",
				"HudModel.CurrentSchool.CurLevelJobTitle=Pupil"
			}, screen =>
			{
				screen = Host.Execute("click 0x1BA48C02");
				Assert.Contains("Text 0x6525F03 \"Intern\"", screen);
				Assert.Contains("Text 0x6525F04 \"Ui/Caption/CareerSelection:Pay (20)\"", screen);
				Assert.Contains("Text 0x6525F03 \"Pupil\"", Host.Execute("click 0x6525F22"));
				GameStandIn.Answers.Remove("HudModel.GetCurrentSimInfo.mName");
				Assert.DoesNotContain("CareerPanel", Host.Execute("raise HudModel.HouseholdChanged"));
			});
		}
		// The Inventory tab shows the sim's two stacks, each with its count.
		[Fact]
		public void InventoryTabShowsTheStacks()
		{
			string items = "HudModel.CurrentSimInventory.InventoryItems";
			InLiveMode(new[]
			{
				"HudModel.GetCurrentSimInfo.mName=Ann", items + "=2", items + ".1.Count=3", items + ".1.TopObject=51", items + ".2.Count=2", items + ".2.TopObject=52"
			}, screen =>
			{
				screen = Host.Execute("click 0x1BA48C06");
				Assert.Matches("InventoryPanel 0x0\\n(.*\\n)*? *InventoryItemWin 0x0\\n *Text 0x66B7E01 \"3\"\\n *InventoryItemWin 0x0\\n *Text 0x66B7E01 \"2\"", screen);
			});
		}
		// The scrapbook pages the sim's memories; clicking the second opens it in the life event
		// dialog.
		[Fact]
		public void ScrapbookOpensTheMemoryClicked()
		{
			string events = "HudModel.LifeEventManager.GetVisibleLifeEvents";
			InLiveMode(new[]
			{
				events + "=2", events + ".1.IsVisible=true", events + ".1.GetLocalizedName=Born", events + ".2.IsVisible=true", events + ".2.GetLocalizedName=Wedding"
			}, screen =>
			{
				screen = Host.Execute("call Sims3.UI.Hud.ScrapbookDialog.Show");
				Assert.Contains("Text 0xB0349A0 \"Ui/Caption/Hud/Scrapbook:Pagination (1, 1)\"", screen);
				Host.Execute("mouse 182517858 down");
				screen = Host.Execute("mouse 182517858 up");
				Assert.Contains("TextEdit 0xAE15650 \"Wedding\"", screen);
				Host.Execute("click 3");
				Assert.Contains("ScrapbookDialog.Show => done", Host.Execute("click 141904416"));
			});
		}
	}
}
