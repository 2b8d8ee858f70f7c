using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using Sims3.SimIFace;
using Sims3.Game;
using Sims3.UI.CAS;
using Sims3.UI.GameEntry;
using Xunit;

namespace Sims3.UI.Tests
{
	// The screens before and between play: main menu, loading screens, play flow, edit town, moving and real estate.
	[Collection("UI")]
	public class GameEntryTests
	{
		public GameEntryTests()
		{
			Host.Boot();
			// A message another test left open keeps its task waiting, and play's single task would wait on it.
			CloseMessages(Host.Frames(0));
		}

		private static string[] Calls()
		{
			lock (GameStandIn.Calls)
			{
				return GameStandIn.Calls.ToArray();
			}
		}

		private static int Count(string prefix)
		{
			return Calls().Count(c => c.StartsWith(prefix));
		}

		// Clicks OK on the prompts in front until none is left.
		private static string CloseMessages(string screen)
		{
			for (int i = 0; i < 4 && screen.Contains("Button 0x2 \"OK\""); i++)
			{
				screen = Host.Execute("click 2");
			}
			return screen;
		}

		// A folder with two saves and two towns, named by the setting the engine's file search reads,
		// and the details the game gives of each.
		private static string MakeSaveFolder()
		{
			string folder = Path.Combine(Path.GetTempPath(), "GameEntryTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(folder, "Alpha.sims3"));
			Directory.CreateDirectory(Path.Combine(folder, "Beta.sims3"));
			File.WriteAllText(Path.Combine(folder, "Riverview.world"), "");
			File.WriteAllText(Path.Combine(folder, "Appleton.world"), "");
			System.Environment.SetEnvironmentVariable(WorldFileSearch.kFolderSetting, folder);
			int saves = Count("MainMenuModel.GetSaveFileDetails(");
			int towns = Count("MainMenuModel.GetWorldFileDetails(");
			GameStandIn.Set("MainMenuModel.GetSaveFileDetails.info." + (saves + 1) + ".mCaption", "Alpha town");
			GameStandIn.Set("MainMenuModel.GetSaveFileDetails.info." + (saves + 1) + ".mTime", "2");
			GameStandIn.Set("MainMenuModel.GetSaveFileDetails.info." + (saves + 2) + ".mCaption", "Beta town");
			GameStandIn.Set("MainMenuModel.GetSaveFileDetails.info." + (saves + 2) + ".mTime", "1");
			GameStandIn.Set("MainMenuModel.GetWorldFileDetails", "true");
			GameStandIn.Set("MainMenuModel.GetWorldFileDetails.info." + (towns + 1) + ".mCaption", "Appleton");
			GameStandIn.Set("MainMenuModel.GetWorldFileDetails.info." + (towns + 2) + ".mCaption", "Riverview");
			GameStandIn.Set("MainMenuModel.LoadAndTransitionToSaveGame", "true");
			return folder;
		}

		private static void RemoveSaveFolder(string folder)
		{
			System.Environment.SetEnvironmentVariable(WorldFileSearch.kFolderSetting, null);
			foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith("MainMenuModel.")).ToList())
			{
				GameStandIn.Answers.Remove(key);
			}
			Directory.Delete(folder, true);
			Host.LeaveMainMenu();
		}

		// Behind the refused licence check, the menu lists the saves and towns of the folder,
		// plays the save picked, deletes one, and starts a new game in the town picked.
		[Fact]
		public void MainMenuPlaysDeletesAndStartsTownsBehindTheRefusedCheck()
		{
			string folder = MakeSaveFolder();
			try
			{
				string screen = Host.ShowMainMenu();
				Assert.Contains("\"Engine:EN_US_ERROR_CRYPTOAPI\"", screen);
				screen = CloseMessages(screen);
				Assert.True(Host.QuitRequested);
				Assert.Contains("\"Alpha town\"", screen);
				screen = Host.Execute("pick 0xD6DA8D05 1");
				Assert.Contains("\"Beta town\"", screen);
				Assert.Equal(2, Regex.Matches(screen, "Text 0xD6DA8D42").Count);
				Host.Execute("click 0xD6DA8F01");
				screen = Host.Execute("click 3");
				Assert.Contains("OptionsModel.SaveName = \"Beta.sims3\"", Calls());
				Assert.Contains(Calls(), c => c.StartsWith("MainMenuModel.LoadAndTransitionToSaveGame(\"Beta.sims3\""));
				Host.Execute("click 0xD6DA8D18");
				screen = Host.Execute("click 2");
				Assert.False(Directory.Exists(Path.Combine(folder, "Beta.sims3")));
				Assert.Single(Regex.Matches(screen, "Text 0xD6DA8D42"));
				Assert.Contains("\"Alpha town\"", screen);
				Host.Execute("click 0xD6DA8D04");
				Host.Execute("click 0xD6DA8F24");
				screen = Host.Execute("pick 0xD6DA8F26 1");
				Assert.Contains("Button 0xD6DA8F24 \"Riverview\"", screen);
				Host.Execute("click 0xD6DA8F01");
				Host.Execute("click 3");
				Assert.Contains(Calls(), c => c.StartsWith("MainMenuModel.LoadAndTransitionToWorld(\"Riverview.world\", null"));
			}
			finally
			{
				RemoveSaveFolder(folder);
			}
		}

		// Copy town copies the save picked under the name typed and lists the copy beside its source; a name
		// already taken shows the warning and copies nothing.
		[Fact]
		public void MainMenuCopiesTheTownBesideItsSource()
		{
			string folder = MakeSaveFolder();
			try
			{
				CloseMessages(Host.ShowMainMenu());
				Host.Execute("click 0xD6DA8D1C");
				Host.Execute("type 2 \"Alpha copy\"");
				Host.Execute("click 3");
				Assert.True(Directory.Exists(Path.Combine(folder, "Alpha copy.sims3")));
				Assert.Contains("Text 0xD6DA8F14 \"Alpha copy\"", Host.Execute("pick 0xD6DA8D05 1"));
				Assert.Contains("Text 0xD6DA8F14 \"Beta town\"", Host.Execute("pick 0xD6DA8D05 2"));
				Host.Execute("click 0xD6DA8D1C");
				Host.Execute("type 2 \"alpha COPY\"");
				string screen = Host.Execute("click 3");
				Assert.Contains("\"Ui/Caption/GameEntry/MainMenu:DifferentName (alpha COPY)\"", screen);
				Assert.Equal(3, Directory.GetDirectories(folder).Length);
				CloseMessages(screen);
			}
			finally
			{
				RemoveSaveFolder(folder);
			}
		}

		// Play for a new game with no town picked (none is the default) asks about logging in, then starts nothing.
		[Fact]
		public void MainMenuPlayWithNoTownPickedStartsNothing()
		{
			string folder = MakeSaveFolder();
			try
			{
				CloseMessages(Host.ShowMainMenu());
				int starts = Count("MainMenuModel.LoadAndTransitionTo");
				Host.Execute("click 0xD6DA8D04");
				string screen = Host.Execute("click 0xD6DA8F01");
				Assert.Contains("\"Ui/Caption/GameEntry/MainMenu:NotLoggedIn\"", screen);
				Host.Execute("click 3");
				Assert.Equal(starts, Count("MainMenuModel.LoadAndTransitionTo"));
			}
			finally
			{
				RemoveSaveFolder(folder);
			}
		}
		// The menu's options popup: Credits scrolls the lines of the credits data; Quit asks the game to quit.
		[Fact]
		public void MainMenuOptionsShowCreditsAndQuit()
		{
			string folder = MakeSaveFolder();
			try
			{
				CloseMessages(Host.ShowMainMenu());
				string screen = Host.Execute("click 0xD6DA8D01");
				Assert.Contains("Text 0x2 \"Ui/Caption/MainMenu:Credits\"", screen);
				screen = Host.Execute("pick 0x3960C001 2");
				Assert.Matches("GameEntryCredits 0x0\\n(.*\\n)*? *Text 0x0 \"Design\"\\n *Text 0x0 \"Programming\"", screen);
				typeof(MainMenu).Assembly.GetType("Sims3.UI.GameEntry.GameEntryCredits").GetMethod("Unload", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
				int quits = Count("MainMenuModel.TransitionToQuit()");
				Host.Execute("click 0xD6DA8D01");
				screen = Host.Execute("pick 0x3960C001 3");
				Assert.DoesNotContain("GameEntryCredits", screen);
				Assert.Equal(quits + 1, Count("MainMenuModel.TransitionToQuit()"));
			}
			finally
			{
				RemoveSaveFolder(folder);
			}
		}

		private static void RemoveAnswers(params string[] prefixes)
		{
			foreach (string key in GameStandIn.Answers.Keys.Where(k => prefixes.Any(p => k.StartsWith(p))).ToList())
			{
				GameStandIn.Answers.Remove(key);
			}
		}

		// The game's lot info for the next map tag the player picks.
		private static void SetLotInfo(ulong lotId, string household)
		{
			GameStandIn.Set("BinModel.GetLotInfo.LotId", lotId.ToString());
			GameStandIn.Set("BinModel.GetLotInfo.householdId", "7");
			GameStandIn.Set("BinModel.GetLotInfo.HouseholdName", household);
		}

		// Play flow comes up and initializes the model; Create household goes to CAS; In world with two
		// lots picked from the game's map tags plays the second; the puck's options save and edit the town.
		[Fact]
		public void PlayFlowCreatesPlaysInWorldSavesAndEditsTown()
		{
			try
			{
				Host.Enter(Responder.GameSubState.PlayFlow, 0);
				Host.Frames(Host.kFramesPerCommand);
				Assert.Contains("PlayFlowModel.Initialize()", Calls());
				GameStandIn.Raise("PlayFlowModel.OnModelInitComplete", PlayFlowStartupState.MainMenuNewGame);
				string screen = Host.Execute("show");
				Assert.Contains("Button 0xAB002 \"In world\"", screen);
				int toCAS = Count("PlayFlowModel.GotoCAS()");
				Host.Execute("click 0xAB001");
				Assert.Equal(toCAS + 1, Count("PlayFlowModel.GotoCAS()"));

				Host.Execute("click 0xAB002");
				SetLotInfo(101, "Goths");
				GameStandIn.Raise("PlayFlowModel.MaptagSelected", 101UL, MaptagTypes.AvailableHousehold);
				SetLotInfo(102, "Pleasants");
				GameStandIn.Raise("PlayFlowModel.MaptagSelected", 102UL, MaptagTypes.AvailableHousehold);
				screen = Host.Execute("click 0x36FC9701");
				Assert.Contains("Text 0xAD101 \"Pleasants\"", screen);
				GameStandIn.Set("HudModel.IsPlayFlowState", "true");
				Host.Execute("click 0xAA204");
				Assert.Contains("PlayFlowModel.PlayExisting(102)", Calls());

				int saves = Count("OptionsModel.SaveGame(True)");
				Host.Execute("click 704513");
				Host.Execute("pick 0x3960C001 0");
				Assert.Equal(saves + 1, Count("OptionsModel.SaveGame(True)"));
				int edits = Count("OptionsModel.EditTown()");
				Host.Execute("click 704513");
				Host.Execute("pick 0x3960C001 1");
				Assert.Equal(edits + 1, Count("OptionsModel.EditTown()"));
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
				RemoveAnswers("BinModel.", "HudModel.");
			}
		}

		// In world, Play before a lot is chosen is not on screen and plays nothing.
		[Fact]
		public void PlayFlowInWorldPlaysNothingBeforeALotIsChosen()
		{
			try
			{
				Host.Enter(Responder.GameSubState.PlayFlow, 0);
				Host.Frames(Host.kFramesPerCommand);
				GameStandIn.Raise("PlayFlowModel.OnModelInitComplete", PlayFlowStartupState.MainMenuNewGame);
				Host.Execute("click 0xAB002");
				int plays = Count("PlayFlowModel.PlayExisting(");
				string screen = Host.Execute("click 0xAA204");
				Assert.StartsWith("Nothing took 0xAA204", screen);
				Assert.Equal(plays, Count("PlayFlowModel.PlayExisting("));
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
			}
		}

		// The player picks a lot's map tag in edit town.
		private static string PickOnMap(ulong lotId, MaptagTypes type)
		{
			GameStandIn.Raise("EditTownModel.MaptagSelected", lotId, type);
			return Host.Frames(Host.kFramesPerCommand);
		}

		// Two households without a lot in a list of the game's, their bin info made from its constructor's
		// arguments (under "list.K" + info), with content IDs after the one given.
		private static void SetHouseholds(string list, string info, int contentIds)
		{
			string[] households = { "Goths", "Pleasants" };
			GameStandIn.Set(list, households.Length.ToString());
			for (int i = 1; i <= households.Length; i++)
			{
				string item = list + "." + i + info;
				GameStandIn.Set(item + ".householdName", households[i - 1]);
				GameStandIn.Set(item + ".contentId", (contentIds + i).ToString());
				GameStandIn.Set(item + ".binType", "Household");
				GameStandIn.Set(item + ".lotId", ulong.MaxValue.ToString());
			}
		}

		// Edit town's bulldoze tool bulldozes an empty lot picked on the map once confirmed, and not when
		// cancelled; an occupied lot goes through eviction first. The library lists two households; the second,
		// selected and placed on an empty house picked on the map, its purchase confirmed, is placed from it; a
		// household's new name given in the change-info dialog and an empty lot's new type reach the model.
		[Fact]
		public void EditTownBulldozesLotsAndPlacesFromTheLibrary()
		{
			const string library = "EditTownModel.GetExportBinInfoList";
			try
			{
				SetHouseholds(library, "", 20);
				for (int i = 1; i <= 2; i++)
				{
					GameStandIn.Set(library + "." + i + ".householdId", (10 + i).ToString());
					GameStandIn.Set(library + "." + i + ".LotTypeFilter", "1");
				}
				Host.Enter(Responder.GameSubState.EditTown, 0);
				Host.Frames(Host.kFramesPerCommand);
				Host.Execute("click 0x53AFAD22");
				GameStandIn.Set("EditTownModel.GetLotValidity", "Valid");
				GameStandIn.Set("EditTownModel.FindLotBinInfo.LotId", "301");
				GameStandIn.Set("EditTownModel.FindLotBinInfo.householdId", ulong.MaxValue.ToString());
				string screen = PickOnMap(301UL, MaptagTypes.AvailableEmptyLot);
				Assert.Contains("Text 0x1 \"Ui/Caption/GameEntry/EditTown:BulldozeConfirm\"", screen);
				int bulldozed = Count("EditTownModel.BulldozeLot(");
				Host.Execute("click 3");
				Assert.Equal(bulldozed, Count("EditTownModel.BulldozeLot("));
				PickOnMap(301UL, MaptagTypes.AvailableEmptyLot);
				Host.Execute("click 2");
				Assert.Equal(bulldozed + 1, Count("EditTownModel.BulldozeLot(301)"));

				GameStandIn.Set("EditTownModel.FindHouseholdBinInfo.LotId", "302");
				GameStandIn.Set("EditTownModel.FindHouseholdBinInfo.householdId", "9");
				GameStandIn.Set("EditTownModel.FindHouseholdBinInfo.HouseholdName", "Goths");
				screen = PickOnMap(302UL, MaptagTypes.AvailableHousehold);
				Assert.Contains("\"Ui/Caption/GameEntry/EditTown:BulldozeWarning (Goths)\"", screen);
				screen = Host.Execute("click 2");
				Assert.Contains("Text 0xE7A40004 \"Goths\"", screen);
				Host.Execute("click 0xE7A40003");
				Assert.Equal(bulldozed + 1, Count("EditTownModel.BulldozeLot("));
				Assert.DoesNotContain(Calls(), c => c.StartsWith("EditTownModel.EvictHousehold("));

				Host.Execute("pick 0x43A1F901 1");
				object second = GameStandIn.Build(typeof(UIBinInfo), library + ".2");
				Assert.Contains(Calls(), c => c.StartsWith("EditTownModel.SetCurrentSelection(") && c.EndsWith(", Library)"));
				// The game tells the UI which item is now selected.
				GameStandIn.Raise("EditTownModel.ItemSelected", second, InfoSource.Library);
				screen = Host.Frames(Host.kFramesPerCommand);
				Assert.Contains("TextEdit 0x36FC9724 \"Pleasants\"", screen);
				Host.Execute("click 0x36FC9701");
				GameStandIn.Set("EditTownModel.PayForLot", "true");
				GameStandIn.Set("EditTownModel.FindLotBinInfo.LotId", "401");
				GameStandIn.Set("BinModel.GetLotInfo.lotAddress", "1 Elm Street");
				screen = PickOnMap(401UL, MaptagTypes.AvailableEmptyHouse);
				Assert.Contains("Text 0xBFF301 \"1 Elm Street\"", screen);
				Host.Execute("click 0xBFF103");
				Assert.Contains(Calls(), c => c.StartsWith("EditTownModel.PlaceFromExportBin(") && c.EndsWith(", 401, MoveIn)"));

				// A household in town: its info changed through the change-info dialog reaches the model.
				GameStandIn.Set("InTown.householdName", "Goths");
				GameStandIn.Set("InTown.lotName", "Elm House");
				GameStandIn.Set("InTown.binType", "InWorldHousehold");
				GameStandIn.Raise("EditTownModel.ItemSelected", GameStandIn.Build(typeof(UIBinInfo), "InTown"), InfoSource.World);
				Host.Execute("click 0x36FC9704");
				screen = Host.Execute("type 0xE7BE7DC4 Munsters");
				Assert.Contains("TextEdit 0xE7BE7DC6 \"Elm House\"", screen);
				Host.Execute("click 0xE7BE7DC1");
				Assert.Contains(Calls(), c => c.StartsWith("EditTownModel.SetHouseholdLotDescription(") && c.Contains(", \"Munsters\", ") && c.Contains("\"Elm House\""));

				// An empty lot made a community lot of the second type the game offers.
				GameStandIn.Set("EditTownModel.LotIsEmpty", "true");
				GameStandIn.Set("EditTownModel.ChangeLotType", "true");
				GameStandIn.Set("EditTownModel.GetCommercialSubTypes", "2");
				GameStandIn.Set("EditTownModel.GetCommercialSubTypes.1.Key", "kDormBasic");
				GameStandIn.Set("EditTownModel.GetCommercialSubTypes.1", "Dorm");
				GameStandIn.Set("EditTownModel.GetCommercialSubTypes.2.Key", "kDormSocial");
				GameStandIn.Set("EditTownModel.GetCommercialSubTypes.2", "Social dorm");
				GameStandIn.Set("EmptyLot.lotId", "501");
				GameStandIn.Set("EmptyLot.binType", "InWorldLot");
				GameStandIn.Raise("EditTownModel.ItemSelected", GameStandIn.Build(typeof(UIBinInfo), "EmptyLot"), InfoSource.World);
				Host.Execute("click 0x36FC9709");
				screen = Host.Execute("click 3");
				Assert.Contains("Button 0x20 \"OK\" [disabled]", screen);
				Host.Execute("pick 4 2");
				screen = Host.Execute("click 32");
				Assert.Contains(Calls(), c => c.StartsWith("EditTownModel.ChangeLotType(501, False, Commercial, kDormSocial, "));
				Assert.Contains("\"Ui/Caption/EditTown/ChangeLotType:SuccessSocial dorm\"", screen);
				Host.Execute("click 2");
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
				RemoveAnswers("EditTownModel.", "BinModel.", "InTown.", "EmptyLot.");
			}
		}

		// The library's second household, with its lot, placed on an empty lot picked on the map: the place
		// dialog turns it a quarter and, accepted, places it there.
		[Fact]
		public void EditTownPlaceDialogTurnsAndPlacesTheSecondHousehold()
		{
			const string library = "EditTownModel.GetExportBinInfoList";
			try
			{
				SetHouseholds(library, "", 20);
				for (int i = 1; i <= 2; i++)
				{
					GameStandIn.Set(library + "." + i + ".binType", "HouseholdLot");
					GameStandIn.Set(library + "." + i + ".householdId", (10 + i).ToString());
					GameStandIn.Set(library + "." + i + ".lotId", (30 + i).ToString());
					GameStandIn.Set(library + "." + i + ".LotTypeFilter", "1");
				}
				Host.Enter(Responder.GameSubState.EditTown, 0);
				Host.Frames(Host.kFramesPerCommand);
				Host.Execute("click 0x53AFAD22");
				Host.Execute("pick 0x43A1F901 1");
				GameStandIn.Raise("EditTownModel.ItemSelected", GameStandIn.Build(typeof(UIBinInfo), library + ".2"), InfoSource.Library);
				Host.Execute("click 0x36FC9701");
				foreach (string answer in new[] { "GetLotValidity=Valid", "FindLotBinInfo.LotId=401", "FindLotBinInfo.householdId=" + ulong.MaxValue, "LotIsEmpty=true", "BeginPlaceLotContents=true", "PayForLot=true" })
				{
					GameStandIn.Set("EditTownModel." + answer.Split('=')[0], answer.Split('=')[1]);
				}
				// Unpaid, the warning shows and the tool takes the next pick.
				GameStandIn.Set("EditTownModel.PayForLot", "false");
				Assert.Contains("EditTown:FundsWarning", PickOnMap(401UL, MaptagTypes.AvailableEmptyLot));
				Host.Execute("click 2");
				GameStandIn.Set("EditTownModel.PayForLot", "true");
				Assert.Contains("Button 0xC1014 [selected]", PickOnMap(401UL, MaptagTypes.AvailableEmptyLot));
				Host.Execute("click 0xC1002");
				Assert.Contains("EditTownModel.PlaceLotContents(Rotate90, Center, True)", Calls());
				Func<string, bool> placed = c => c.StartsWith("EditTownModel.PlaceFromExportBin(" + library + ".2(") && c.EndsWith(", 401, MoveIn)");
				int before = Calls().Count(placed);
				Host.Execute("click 0xC1003");
				Assert.Equal(before + 1, Calls().Count(placed));
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
				RemoveAnswers("EditTownModel.");
			}
		}

		// Of two households in town, the second, exported to the library without its lot once the reset is
		// accepted, is the one the game exports.
		[Fact]
		public void EditTownExportsTheSecondHouseholdWithoutItsLot()
		{
			string[] households = { "Goths", "Pleasants" };
			try
			{
				for (int i = 1; i <= 2; i++)
				{
					GameStandIn.Set("Town" + i + ".householdName", households[i - 1]);
					GameStandIn.Set("Town" + i + ".householdId", (10 + i).ToString());
					GameStandIn.Set("Town" + i + ".binType", "InWorldHousehold");
				}
				GameStandIn.Set("EditTownModel.CanModifyHousehold", "true");
				Host.Enter(Responder.GameSubState.EditTown, 0);
				Host.Frames(Host.kFramesPerCommand);
				GameStandIn.Raise("EditTownModel.ItemSelected", GameStandIn.Build(typeof(UIBinInfo), "Town1"), InfoSource.World);
				GameStandIn.Raise("EditTownModel.ItemSelected", GameStandIn.Build(typeof(UIBinInfo), "Town2"), InfoSource.World);
				Host.Execute("click 0x36FC9705");
				Assert.Contains("Text 0x288D1704 \"Pleasants\"", Host.Execute("click 2"));
				Host.Execute("click 0x288D1702");
				Assert.Contains(Calls(), c => c.StartsWith("EditTownModel.ExportHouseholdFromWorld(Town2(") && c.EndsWith(", False)"));
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
				RemoveAnswers("EditTownModel.", "Town1.", "Town2.");
			}
		}

		// Back from CAS with a household of pets only, the lot picked asks to merge them into its
		// household; cancel merges nothing, Merge places them there and plays the lot.
		[Fact]
		public void PlayFlowMergesThePetHouseholdIntoTheLotPicked()
		{
			try
			{
				GameStandIn.Set("PlayFlowModel.SelectedBinContentId", "22");
				GameStandIn.Set("BinModel.FindExportBinInfo.BinInfo.householdName", "Whiskers");
				SetLotInfo(101, "Goths");
				GameStandIn.Set("EditTownModel.PlaceFromExportBin", "Success");
				Host.Enter(Responder.GameSubState.PlayFlow, 0);
				Host.Frames(Host.kFramesPerCommand);
				GameStandIn.Raise("PlayFlowModel.OnModelInitComplete", PlayFlowStartupState.ReturnFromCAS);
				GameStandIn.Raise("PlayFlowModel.MaptagSelected", 101UL, MaptagTypes.AvailableHousehold);
				Assert.Contains("Text 0xBFF302 \"Goths\"", Host.Frames(Host.kFramesPerCommand));
				int placed = Count("EditTownModel.PlaceFromExportBin(");
				int played = Count("PlayFlowModel.PlayExisting(101)");
				Host.Execute("click 0xBFF104");
				Assert.Equal(placed, Count("EditTownModel.PlaceFromExportBin("));
				GameStandIn.Raise("PlayFlowModel.MaptagSelected", 101UL, MaptagTypes.AvailableHousehold);
				Host.Frames(Host.kFramesPerCommand);
				Host.Execute("click 0xBFF103");
				Assert.Contains("EditTownModel.PlaceFromExportBin(BinModel.FindExportBinInfo.BinInfo(, , , , , householdName=Whiskers, , , , , , , , , , , , , , , , ), 101, MoveInActivate, False) => Success", Calls());
				Assert.Equal(played + 1, Count("PlayFlowModel.PlayExisting(101)"));
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
				RemoveAnswers("PlayFlowModel.", "BinModel.", "EditTownModel.");
			}
		}

		// Travelling to university, the rent panel of the first dorm (dearer than the funds) refuses to
		// rent; the second is rented and played.
		[Fact]
		public void UniversityRentPanelRentsTheAffordableDorm()
		{
			try
			{
				GameStandIn.Set("PlayFlowModel.GetTravelHouseholdFunds", "1500");
				GameStandIn.Set("PlayFlowModel.GetUniversityLotRentalPrice.furnishedPrice.1", "2000");
				GameStandIn.Set("PlayFlowModel.GetUniversityLotRentalPrice.furnishedPrice", "1200");
				GameStandIn.Set("HudModel.IsPlayFlowState", "true");
				for (ulong lot = 201; lot <= 202; lot++)
				{
					GameStandIn.Set("BinModel.GetLotInfo(" + lot + ").lotId", lot.ToString());
				}
				Host.Enter(Responder.GameSubState.PlayFlow, 0);
				Host.Frames(Host.kFramesPerCommand);
				GameStandIn.Raise("PlayFlowModel.OnModelInitComplete", PlayFlowStartupState.UniversityTravel);
				GameStandIn.Raise("PlayFlowModel.MaptagSelected", 201UL, MaptagTypes.AvailableEmptyHouse);
				Assert.Contains("Button 0xBFF103 [disabled]", Host.Frames(Host.kFramesPerCommand));
				GameStandIn.Raise("PlayFlowModel.MaptagSelected", 202UL, MaptagTypes.AvailableEmptyHouse);
				Assert.Contains("Text 0xE7D6920 \"§1,200\"", Host.Frames(Host.kFramesPerCommand));
				Host.Execute("click 0xBFF103");
				Assert.Contains("PlayFlowModel.ActiveLotId = 202", Calls());
				Host.Execute("click 0xAA204");
				Assert.Contains("PlayFlowModel.PlayWithTravelHousehold(202)", Calls());
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
				RemoveAnswers("PlayFlowModel.", "BinModel.", "HudModel.");
			}
		}

		// The windows of the UI's top window, found by control ID.
		private static T Find<T>(uint id) where T : WindowBase
		{
			return UIManager.GetUITopWindow().GetChildByID(id, true) as T;
		}

		private const string kTipPick = "Responder.GetRandomObjectFromList(";
		private static readonly string[] kTips = { "Gameplay/GameTips:SaveOften", "Gameplay/GameTips:VisitNeighbours" };

		// The new-game loading screen welcomes to the town, shows a game tip and the next after the
		// tunable interval, fills its bar as frames pass, and once unloaded comes down and tells the game.
		[Fact]
		public void NewGameLoadingScreenShowsTipsFillsAndComesDown()
		{
			FieldInfo interval = typeof(LoadingScreenController).GetField("kSecondsBetweenGameTips", BindingFlags.NonPublic | BindingFlags.Static);
			object seconds = interval.GetValue(null);
			try
			{
				// The game's tuning sets the interval.
				interval.SetValue(null, 1);
				GameStandIn.Set("Town.mCaption", "Riverview");
				// The game picks each tip from those not yet seen.
				GameStandIn.Set(kTipPick + "[\"" + kTips[0] + "\", \"" + kTips[1] + "\"])", kTips[0]);
				GameStandIn.Set(kTipPick + "[\"" + kTips[1] + "\"])", kTips[1]);
				string screen = Host.Execute("call Sims3.UI.LoadingScreenController.LoadNewGameLoadingScreen Town");
				Assert.Contains("Text 0x6EB5220 \"Ui/Caption/GameEntry/LoadingScreen:WelcomeText (Riverview)\"", screen);
				Assert.Contains("Text 0x6EB5201 \"" + kTips[0] + "\"", screen);
				float filled = Find<FillBarController>(0x06EB5200).Value;
				Thread.Sleep(2100);
				screen = Host.Frames(2);
				Assert.True(Find<FillBarController>(0x06EB5200).Value > filled);
				Assert.Contains("Text 0x6EB5201 \"" + kTips[1] + "\"", screen);

				int disposed = Count("HudModel.LoadingScreenDisposed()");
				LoadingScreenController.Unload();
				Host.Frames(6);
				Thread.Sleep(600);
				screen = Host.Frames(2);
				Assert.DoesNotContain("0x6EB5201", screen);
				Assert.Equal(disposed + 1, Count("HudModel.LoadingScreenDisposed()"));
			}
			finally
			{
				interval.SetValue(null, seconds);
				RemoveAnswers("Town.", kTipPick);
				LoadingScreenController.UnloadNow();
			}
		}

		// The moving model's sims of one side, each one the model lets move.
		private static void SetSims(bool source, params string[] names)
		{
			string sims = "Mover.GetSims(" + source + ")";
			GameStandIn.Set(sims, names.Length.ToString());
			for (int i = 0; i < names.Length; i++)
			{
				GameStandIn.Set(sims + "." + (i + 1), "true");
				GameStandIn.Set(sims + "." + (i + 1) + ".Key", names[i]);
				GameStandIn.Set(names[i] + ".FullName", names[i] + " Sim");
			}
		}

		// The moving dialog with two sims on each side moves the one picked across, and OK, confirmed,
		// has the moving model apply it.
		[Fact]
		public void MoveDialogMovesTheSimPickedAcrossAndApplies()
		{
			string[] sims = { "Ann", "Bob", "Cy", "Di" };
			try
			{
				SetSims(true, sims[0], sims[1]);
				SetSims(false, sims[2], sims[3]);
				Host.Execute("call Sims3.UI.MoveDialog.Show Mover");
				string screen = Host.Execute("call Sims3.UI.MoveDialog.Run");
				Assert.Matches("ItemGrid 0x19\\n(.*\\n)*?.*\"Ann Sim\"\\n(.*\\n)*?.*\"Bob Sim\"\\n(.*\\n)*? *ItemGrid 0x119\\n(.*\\n)*?.*\"Cy Sim\"\\n(.*\\n)*?.*\"Di Sim\"", screen);
				// With no sim picked the arrow moves nobody.
				screen = Host.Execute("click 5");
				Assert.Matches("ItemGrid 0x19\\n(.*\\n)*?.*\"Bob Sim\"\\n(.*\\n)*? *ItemGrid 0x119", screen);
				Host.Execute("pick 0x19 1");
				screen = Host.Execute("click 5");
				Assert.Matches("ItemGrid 0x119\\n(.*\\n)*?.*\"Bob Sim\"", screen);
				Host.Execute("click 3");
				screen = Host.Execute("click 2");
				Assert.Contains("Mover.Apply()", Calls());
				Assert.Contains("Sims3.UI.MoveDialog.Run => Accepted", screen);
			}
			finally
			{
				MoveDialog.Shutdown();
				RemoveAnswers("Mover.", sims[0], sims[1], sims[2], sims[3]);
			}
		}

		// A move declined at the confirmation leaves the moving dialog open, nothing over it.
		[Fact]
		public void MoveDialogStaysOpenWhenTheMoveIsDeclined()
		{
			try
			{
				SetSims(true, "Ann");
				SetSims(false, "Cy");
				Host.Execute("call Sims3.UI.MoveDialog.Show Mover");
				Host.Execute("call Sims3.UI.MoveDialog.Run");
				Host.Execute("click 3");
				Host.Execute("click 3");
				// A processing notice left open would show after half a second.
				Thread.Sleep(600);
				string screen = Host.Frames(2);
				Assert.Contains("Mover.OnCanceled()", Calls());
				Assert.DoesNotContain("Global:Processing", screen);
				Assert.Contains("Button 0x3 \"OK\"", screen);
			}
			finally
			{
				MoveDialog.Shutdown();
				RemoveAnswers("Mover.", "Ann", "Cy");
			}
		}

		// The real estate dialog lists two owned properties and sells the second one picked; of two
		// properties for sale, one dearer than the household's funds can't be bought, the other can.
		[Fact]
		public void RealEstateSellsThePropertyPickedAndBuysOnlyWhatFundsAllow()
		{
			try
			{
				GameStandIn.Set("Owned", "2");
				GameStandIn.Set("Owned.1.PropertyType", "PrivateLot");
				GameStandIn.Set("Owned.1.LocalizedName", "Beach");
				GameStandIn.Set("Owned.2.PropertyType", "PrivateLot");
				GameStandIn.Set("Owned.2.LocalizedName", "Lake");
				GameStandIn.Set("RealEstateModel.GetPropertiesForSale", "2");
				GameStandIn.Set("RealEstateModel.GetPropertiesForSale.1.Name", "Castle");
				GameStandIn.Set("RealEstateModel.GetPropertiesForSale.1.Cost", "90000");
				GameStandIn.Set("RealEstateModel.GetPropertiesForSale.2.Name", "Cabin");
				GameStandIn.Set("RealEstateModel.GetPropertiesForSale.2.Cost", "800");
				GameStandIn.Set("BuyModel.AvailableFunds", "1000");
				string screen = Host.Execute("call Sims3.UI.RealEstateDialog.Show Owned");
				Assert.Matches("TableContainer 0x3\\n(.*\\n)*?.*\"Beach\"\\n(.*\\n)*?.*\"Lake\"", screen);
				Assert.Contains("Button 0x10 \"Sell\" [disabled]", screen);
				// The table's grid has three cells to a row: the second row begins at cell 3.
				Host.Execute("pick 0x3 3");
				screen = Host.Execute("click 0x10");
				Assert.Contains(Calls(), c => c.StartsWith("RealEstateModel.SellProperty("));
				Assert.Matches("TableContainer 0x3\\n(.*\\n)*?.*\"Beach\"", screen);
				Assert.DoesNotContain("\"Lake\"", screen);

				Host.Execute("click 0x14");
				// The table lists Cabin, then Castle.
				screen = Host.Execute("pick 0x18 3");
				Assert.Contains("Button 0x17 \"Buy\" [disabled]", screen);
				Host.Execute("click 0x17");
				Assert.DoesNotContain("RealEstateModel.GetPropertiesForSale.1.Buy()", Calls());
				screen = Host.Execute("pick 0x18 0");
				Assert.Contains("Button 0x17 \"Buy\"\n", screen);
				Host.Execute("click 0x17");
				Assert.Contains("RealEstateModel.GetPropertiesForSale.2.Buy()", Calls());
			}
			finally
			{
				// The dialog's OK trigger closes it (its grid's cells hold texts with the OK button's ID).
				Host.Execute("trigger 0x042B0000");
				RemoveAnswers("Owned", "RealEstateModel.", "BuyModel.");
			}
		}

		// The other loading screens: a saved game's shows its household, a trip's names the destination and
		// plays its loop, CAS's entry screen names the CAS mode, its exit screen and the lot mini-load come up
		// and go; the mini-load stops when the game's screen-masked step does not go on.
		[Fact]
		public void OtherLoadingScreensComeUpAndGo()
		{
			try
			{
				GameStandIn.Set("Save.mHouseholdName", "Goths");
				string screen = Host.Execute("call Sims3.UI.LoadingScreenController.LoadSaveGameLoadingScreen Save");
				Assert.Contains("Text 0x6EB5211 \"Goths\"", screen);
				LoadingScreenController.UnloadNow();

				screen = Host.Execute("call Sims3.UI.LoadingScreenController.LoadTravellingLoadingScreen Paris Paris false false");
				Assert.Contains("Text 0x6EB5220 \"Ui/Caption/TravelLoadingScreen:TravelingTo (Paris)\"", screen);
				Assert.Contains("HudModel.PlayLoadLoopAudio(Paris)", Calls());
				int stops = Count("HudModel.StopLoadLoopAudio()");
				LoadingScreenController.UnloadNow();
				Assert.Equal(stops + 1, Count("HudModel.StopLoadLoopAudio()"));

				GameStandIn.Set("CASModel.CASMode", "Stylist");
				screen = Host.Execute("call Sims3.UI.CAS.LoadScreen.Show");
				Assert.Contains("Text 0x1 \"Ui/Caption/CAS/Loadscreen:StylingCaption\"", screen);
				screen = Host.Execute("call Sims3.UI.CAS.LoadScreen.Close");
				Assert.DoesNotContain("StylingCaption", screen);

				int delays = Count("HudModel.DelayNextStateStartup()");
				Host.Execute("call Sims3.UI.CAS.CASExitLoadScreen.Show false");
				Assert.Equal(delays + 1, Count("HudModel.DelayNextStateStartup()"));
				Assert.True(CASExitLoadScreen.Loading());
				// Closed, it stays its minimum time, then fades out.
				Host.Execute("call Sims3.UI.CAS.CASExitLoadScreen.Close");
				Stopwatch waited = Stopwatch.StartNew();
				while (CASExitLoadScreen.Loading() && waited.ElapsedMilliseconds < 6000)
				{
					Thread.Sleep(100);
					Host.Frames(1);
				}
				Assert.False(CASExitLoadScreen.Loading());

				screen = Host.Execute("call Sims3.UI.GameEntry.MiniLoad.Show true 301 Masked Loaded Unmasked null");
				Host.Frames(Host.kFramesPerCommand);
				Assert.Contains("Masked(null)", Calls());
				Assert.DoesNotContain("Loaded(null)", Calls());
				Assert.False(MiniLoad.Loading);
			}
			finally
			{
				LoadingScreenController.UnloadNow();
				RemoveAnswers("Save.", "CASModel.");
			}
		}

		// With interactive loading on, the loader asks to find one of two objects; its object found scores
		// its points and the loader asks for the other; the other, not yet asked for, can't be clicked.
		[Fact]
		public void InteractiveLoaderScoresTheObjectFound()
		{
			const string screens = "LoadingScreenController.sInteractiveLoadScreens";
			string[] finds = { "Find the lamp", "Find the cat" };
			try
			{
				DeviceConfig.SetOption("EnableInteractiveLoading", 1);
				// The game hands the UI two interactive screens, each with the lamp (button 0x100, 10 points) and the cat (0x101, 20).
				Host.Execute("set " + screens + " 2");
				Host.Execute("set " + screens + ".2 " + screens + ".1");
				Host.Execute("set " + screens + ".1.mLayoutName InteractiveLoadingScreen");
				Host.Execute("set " + screens + ".1.mFindables 2");
				for (int i = 1; i <= 2; i++)
				{
					string find = screens + ".1.mFindables." + i;
					Host.Execute("set " + find + ".mLocalizedFindText \"" + finds[i - 1] + "\"");
					Host.Execute("set " + find + ".mButtonIds 1");
					Host.Execute("set " + find + ".mButtonIds.1 " + (0xFF + i));
					Host.Execute("set " + find + ".mPointValue " + 10 * i);
				}
				LoadingScreenController.ClearPointsEarned();
				string screen = Host.Execute("call Sims3.UI.LoadingScreenController.LoadNewGameLoadingScreen Town");
				int asked = screen.Contains("\"Find the lamp\"") ? 0 : 1;
				Assert.Contains("Text 0xFDAE9B0 \"" + finds[asked] + "\"", screen);
				screen = Host.Execute("click 0x" + (0x101 - asked).ToString("X"));
				Assert.StartsWith("Nothing took", screen);
				Assert.Equal(0, LoadingScreenController.GetPointsEarnedDuringLastLoad());
				screen = Host.Execute("click 0x" + (0x100 + asked).ToString("X"));
				Assert.Equal(10 * (asked + 1), LoadingScreenController.GetPointsEarnedDuringLastLoad());
				Assert.Contains("Text 0xFDAE9F0 \"Gameplay/Systems/InteractiveLoad:PointsEarned (" + 10 * (asked + 1) + ")\"", screen);
				Assert.Contains("Text 0xFDAE9B0 \"" + finds[1 - asked] + "\"", screen);
			}
			finally
			{
				LoadingScreenController.UnloadNow();
				RemoveAnswers(screens);
				LoadingScreenController.ClearPointsEarned();
				DeviceConfig.SetOption("EnableInteractiveLoading", 0);
			}
		}

		// A first load with a single interactive screen shows that screen.
		[Fact]
		public void InteractiveLoaderShowsItsOnlyScreen()
		{
			const string screens = "LoadingScreenController.sInteractiveLoadScreens";
			try
			{
				// A load with interactive loading off leaves no screen chosen, as at the game's start.
				Host.Execute("call Sims3.UI.LoadingScreenController.LoadNewGameLoadingScreen Town");
				LoadingScreenController.UnloadNow();
				DeviceConfig.SetOption("EnableInteractiveLoading", 1);
				Host.Execute("set " + screens + " 1");
				Host.Execute("set " + screens + ".1.mLayoutName InteractiveLoadingScreen");
				Host.Execute("set " + screens + ".1.mFindables 1");
				Host.Execute("set " + screens + ".1.mFindables.1.mLocalizedFindText \"Find the lamp\"");
				string screen = Host.Execute("call Sims3.UI.LoadingScreenController.LoadNewGameLoadingScreen Town");
				Assert.Contains("Text 0xFDAE9B0 \"Find the lamp\"", screen);
			}
			finally
			{
				LoadingScreenController.UnloadNow();
				RemoveAnswers(screens);
				DeviceConfig.SetOption("EnableInteractiveLoading", 0);
			}
		}

		// Import: of two households in the library bin, the second picked and placed, on a house picked on
		// the map and bought unfurnished, is played there; where the game finds no lot it can afford, the
		// flow says so and goes no further.
		[Fact]
		public void PlayFlowImportPlaysTheHouseholdPickedFromTheBin()
		{
			const string bin = "BinModel.ExportBinContents";
			try
			{
				SetHouseholds(bin, ".BinInfo", 30);
				for (int i = 1; i <= 2; i++)
				{
					string item = bin + "." + i;
					GameStandIn.Set(item + ".Type", "Household");
					GameStandIn.Set(item + ".ContentId", (30 + i).ToString());
					GameStandIn.Set(item + ".LotId", ulong.MaxValue.ToString());
					GameStandIn.Set(item + ".HasHumanSims", "true");
					// The game finds a bin item by its content ID.
					GameStandIn.Set("BinModel.FindExportBinInfo(" + (30 + i) + ")", item);
				}
				Host.Enter(Responder.GameSubState.PlayFlow, 0);
				Host.Frames(Host.kFramesPerCommand);
				GameStandIn.Raise("PlayFlowModel.OnModelInitComplete", PlayFlowStartupState.MainMenuNewGame);
				Host.Execute("click 0xAB003");

				// The first: the game finds no lot the household can afford.
				GameStandIn.Set("PlayFlowModel.CheckLotAvailability", "NoneAffordable");
				Host.Execute("pick 0xAE001 0");
				string screen = Host.Execute("click 0x36FC9701");
				Assert.Contains("\"Ui/Caption/GameEntry/PlayFlow/Instructions/Title:ErrorNoneAffordable\"", screen);
				Host.Execute("click 0xAA201");

				GameStandIn.Set("PlayFlowModel.CheckLotAvailability", "LotsAvailable");
				screen = Host.Execute("pick 0xAE001 1");
				Assert.Contains("TextEdit 0x36FC9724 \"Pleasants\"", screen);
				Host.Execute("click 0x36FC9701");
				Assert.Contains("PlayFlowModel.SelectedBinContentId = 32", Calls());
				GameStandIn.Set("PlayFlowModel.GetLotPrice", "true");
				GameStandIn.Set("PlayFlowModel.GetLotPrice.unfurnishedPrice", "500");
				GameStandIn.Set("PlayFlowModel.GetLotPrice.furnishedPrice", "800");
				GameStandIn.Set("BinModel.GetLotInfo.LotId", "601");
				GameStandIn.Raise("PlayFlowModel.MaptagSelected", 601UL, MaptagTypes.AvailableEmptyHouse);
				screen = Host.Frames(Host.kFramesPerCommand);
				Assert.Contains("Text 0xBFF201 \"§500\"", screen);
				Host.Execute("click 0xBFF101");
				Host.Execute("click 0xBFF103");
				GameStandIn.Set("HudModel.IsPlayFlowState", "true");
				Host.Execute("click 0xAA204");
				Assert.Contains(Calls(), c => c.StartsWith("PlayFlowModel.PlayBinHousehold(") && c.EndsWith(", 601, False)"));
			}
			finally
			{
				Host.Enter(Responder.GameSubState.None, 0);
				Host.Frames(Host.kFramesPerCommand);
				RemoveAnswers("BinModel.", "PlayFlowModel.", "HudModel.");
			}
		}
	}
}
