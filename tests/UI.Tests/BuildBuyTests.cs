using System;
using System.Collections.Generic;
using System.Linq;
using Sims3.Game;
using Sims3.SimIFace;
using Sims3.SimIFace.BuildBuy;
using Xunit;

namespace Sims3.UI.Tests
{
	// Build, buy and blueprint modes, and the design tool on objects, on the UI that the start brings up.
	[Collection("UI")]
	public class BuildBuyTests
	{
		public BuildBuyTests()
		{
			Host.Boot();
			// Wrappers that earlier tests dropped are finalized now, not in the middle of a test.
			GC.Collect();
			GC.WaitForPendingFinalizers();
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

		private static BuildBuyProduct Product(string name, int price)
		{
			return new BuildBuyProduct { CatalogName = name, Price = price };
		}

		// Build mode comes up on the lot, its tools open their catalogs (a door barred from a home lot
		// greyed out), and leaving exits it.
		[Fact]
		public void BuildModeComesUpPicksAProductAndExits()
		{
			GameStandIn.Set("BuildModel.GetShowBuildProduct", "true");
			UserToolUtils.Products.Add(new BuildBuyProduct { CatalogName = "Door A", Price = 100, BuildCategoryFlags = 2, RoomTypeFlags = 0x200 });
			UserToolUtils.Products.Add(new BuildBuyProduct { CatalogName = "Door B", Price = 250, BuildCategoryFlags = 2 });
			try
			{
				int entered = Count("BuildModel.EnterBuildMode(7)");
				Host.Enter(Responder.GameSubState.BuildMode, 7);
				string screen = Host.Frames(Host.kFramesPerCommand);
				Assert.Contains("BuildController", screen);
				Assert.Equal(entered + 1, Count("BuildModel.EnterBuildMode(7)"));
				Assert.DoesNotContain("Window 0x390", screen);
				screen = Host.Execute("click 0x1005");
				Assert.Matches("Window 0x390\n *ExpandableCatalogGrid 0x393\n.*\n.*\n.*\n *Window 0x0 \\[disabled\\]\n.*\n *Text 0x22 \"§100\"\n.*\n *Window 0x0\n.*\n *Text 0x22 \"§250\"", screen);
				Host.Execute("pick 0x393 0");
				Assert.Contains("HudModel.ShowGreyedOutTooltip(\"Ui/Caption/BuildBuy:CommercialInResidentialWarning\", (0, 0))", Calls());
				Host.Execute("pick 0x393 1");
				Assert.Equal("BuildModel.SelectBuildProduct(4, Door B)", Calls().Last(c => c.StartsWith("BuildModel.SelectBuildProduct(")));
				Host.Execute("click 0x8FFFFA04");
				Assert.Contains("BuildModel.ExitBuildMode()", Calls());
			}
			finally
			{
				UserToolUtils.Products.Clear();
				Leave("BuildModel.GetShowBuildProduct");
			}
		}

		// With the pointer over the second door of the catalog, the tooltip names it and gives its price.
		[Fact]
		public void CatalogTooltipShowsTheProductUnderThePointer()
		{
			GameStandIn.Set("BuildModel.GetShowBuildProduct", "true");
			GameStandIn.Set("StoreUI.GetBBFeaturedStoreItems", new List<object> { Product("Door A", 100), Product("Door B", 250) });
			EnterBuildMode();
			try
			{
				Host.Execute("click 0x1005");
				ItemGrid grid = UIManager.GetUITopWindow().GetChildByID(0x390, true).GetChildByID(0xA5FE43C, true) as ItemGrid;
				// The middle of the second cell of the grid's first row.
				Vector2 cell = grid.WindowToScreen(new Vector2(grid.CellArea.x * 1.5f, grid.CellArea.y / 2f));
				string screen = Host.Execute(FormattableString.Invariant($"mouse 0xA5FE43C move {cell.x} {cell.y}"));
				System.Diagnostics.Stopwatch waited = System.Diagnostics.Stopwatch.StartNew();
				while (!screen.Contains("Text 0x6FB8908") && waited.ElapsedMilliseconds < 5000)
				{
					System.Threading.Thread.Sleep(50);
					screen = Host.Frames(1);
				}
				Assert.Matches("Text 0x5EE0400 \"Door B\"\\n *Text 0x6FB8908 \"§250\"", screen);
			}
			finally
			{
				Host.NativeUI.SetCursorPosition(new Vector2(-1f, -1f));
				Leave("BuildModel.GetShowBuildProduct", "StoreUI.GetBBFeaturedStoreItems");
			}
		}

		// The wall paint catalog lists the engine's two wall patterns with their prices; the second
		// picked is the one selected to paint with.
		[Fact]
		public void WallPaintSelectsThePatternPicked()
		{
			string[] patterns = { "UserToolUtils.WallPatterns", "UserToolUtils.WallPatterns.1.Product.CatalogName", "UserToolUtils.WallPatterns.1.Product.Price",
				"UserToolUtils.WallPatterns.2.Product.CatalogName", "UserToolUtils.WallPatterns.2.Product.Price", "BuildModel.GetShowBuildProduct" };
			string[] values = { "2", "Brick", "5", "Stripes", "8", "true" };
			for (int i = 0; i < patterns.Length; i++)
			{
				GameStandIn.Set(patterns[i], values[i]);
			}
			EnterBuildMode();
			try
			{
				string screen = Host.Execute("click 0x1003");
				Assert.Matches("Text 0x21 \"Brick\"\\n *Text 0x22 \"§5\"(.*\\n)*? *Text 0x21 \"Stripes\"\\n *Text 0x22 \"§8\"", screen);
				Host.Execute("pick 0x323 1");
				Assert.Contains("BuildModel.SelectBuildPreset(1, UserToolUtils.WallPatterns.2)", Calls());
			}
			finally
			{
				Leave(patterns);
			}
		}

		private static void EnterBuildMode()
		{
			Host.Enter(Responder.GameSubState.BuildMode, 7);
			Host.Frames(Host.kFramesPerCommand);
		}

		// Buy mode, once the default category that it opens half a second in has taken the hand tool back.
		private static void EnterBuyModeSettled()
		{
			Host.Enter(Responder.GameSubState.BuyMode, 7);
			System.Threading.Thread.Sleep(600);
			Host.Frames(Host.kFramesPerCommand);
		}

		// Back to no game state, with the answers that a test set removed.
		private static void Leave(params string[] answers)
		{
			Host.Enter(Responder.GameSubState.None, 0);
			Host.Frames(Host.kFramesPerCommand);
			foreach (string answer in answers)
			{
				GameStandIn.Answers.Remove(answer);
			}
		}

		// The snapshot key in build mode flashes the camera and leaves the snapshot's path; the flash of the next
		// snapshot tells where the first was left, once.
		[Fact]
		public void SnapshotKeyLeavesAPathTheNextFlashTellsOnce()
		{
			EnterBuildMode();
			try
			{
				Host.Execute("trigger 0x02551101");
				string notice = "LocalizationModel.LocalizeString(\"Ui/Feedback/Video:SnapshotTaken\", [\"" + SimIFace.VideoRecording.VideoRecorder.LastSnapshotPath + "\"])";
				Assert.NotEmpty(SimIFace.VideoRecording.VideoRecorder.LastSnapshotPath);
				Assert.Equal(0, Count(notice));
				Host.Execute("frames 20");
				Host.Execute("trigger 0x02551101");
				Assert.Equal(1, Count(notice));
				Host.Execute("frames 20");
				Host.Execute("trigger 0x02551101");
				Assert.Equal(1, Count(notice));
			}
			finally
			{
				Leave();
			}
		}

		// A photograph's camera flash does not tell the path that a snapshot left.
		[Fact]
		public void PhotographFlashTellsNoSnapshotPath()
		{
			EnterBuildMode();
			try
			{
				Host.Execute("trigger 0x02551101");
				string notice = "LocalizationModel.LocalizeString(\"Ui/Feedback/Video:SnapshotTaken\", [\"" + SimIFace.VideoRecording.VideoRecorder.LastSnapshotPath + "\"])";
				Host.Execute("frames 20");
				GameStandIn.Set("PhotographyModel.PhotographShotsRemaining", "5");
				Host.Execute("call Sims3.UI.ScreenGrabController.Capture Photography 2 0 5 0 0 0 0 0 0 0");
				Assert.Contains("ScreenGrabController.Capture => True", Host.Execute("trigger 0x959E1CB8"));
				Host.Execute("frames 20");
				Assert.Equal(0, Count(notice));
			}
			finally
			{
				Leave("PhotographyModel.PhotographShotsRemaining");
			}
		}

		// The walls tool starts on the wall create tool; the room create button takes its place.
		[Fact]
		public void WallCreateButtonSetsTheWallTool()
		{
			EnterBuildMode();
			try
			{
				string screen = Host.Execute("click 0x1002");
				Assert.Contains("Button 0x301 [selected]", screen);
				screen = Host.Execute("click 0x302");
				Assert.Contains("Button 0x302 [selected]", screen);
				Assert.Contains("Button 0x301\n", screen);
			}
			finally
			{
				Leave();
			}
		}

		// On a resort lot the resort tab of the community catalog stays chosen when the catalog is opened again.
		[Fact]
		public void ResortTabStaysChosenOnAResortLot()
		{
			GameStandIn.Set("BuildModel.IsCommunityLot", "true");
			GameStandIn.Set("BuildModel.IsResort", "true");
			EnterBuildMode();
			try
			{
				Host.Execute("click 0x1006");
				Host.Execute("click 0x3505/0x5C27460");
				Host.Execute("click 0x1005");
				Assert.Matches("TabControl 0x3505\\n *Button 0x5C27460 \\[selected\\]", Host.Execute("click 0x1006"));
				Assert.StartsWith("StoreUI.GetBBFeaturedStoreItems(4294967295, 536870912,", Calls().Last(c => c.StartsWith("StoreUI.GetBBFeaturedStoreItems(")));
			}
			finally
			{
				Leave("BuildModel.IsCommunityLot", "BuildModel.IsResort");
			}
		}

		// The interior designer's window shows the gig's requirements; turning in waits until all are met.
		[Fact]
		public void RenovationWindowShowsTheRequirements()
		{
			GameStandIn.Set("BuildModel.InteriorDesignerModel.GetRequirements", "2");
			GameStandIn.Set("BuildModel.InteriorDesignerModel.GetRequirements.1.Label", "Sofa");
			GameStandIn.Set("BuildModel.InteriorDesignerModel.GetRequirements.1.Satisfied", "true");
			GameStandIn.Set("BuildModel.InteriorDesignerModel.GetRequirements.2.Label", "Lamp");
			EnterBuildMode();
			try
			{
				string screen = Host.Frames(0);
				Assert.Matches("Window 0x91CCF10\\n *Text 0x1 \"Sofa\"\\n *Window 0x91CCF11\\n *Text 0x1 \"Lamp\"", screen);
				Assert.DoesNotContain("Window 0x91CCF12", screen);
				Assert.Contains("Button 0x9B5F511 [disabled]", screen);
			}
			finally
			{
				Leave("BuildModel.InteriorDesignerModel.GetRequirements", "BuildModel.InteriorDesignerModel.GetRequirements.1.Label",
					"BuildModel.InteriorDesignerModel.GetRequirements.1.Satisfied", "BuildModel.InteriorDesignerModel.GetRequirements.2.Label");
			}
		}

		// Each tool of the puck opens its own catalog.
		[Theory]
		[InlineData("0x1012", "0x340")]
		[InlineData("0x1009", "0x3B0")]
		[InlineData("0x1008", "0x3E0")]
		[InlineData("0x1013", "0x6EE34E8")]
		[InlineData("0x100B", "0x380")]
		[InlineData("0x100F", "0x3C0")]
		[InlineData("0x1005", "0x390")]
		[InlineData("0x1014", "0x390")]
		public void EachToolOpensItsCatalog(string tool, string catalog)
		{
			EnterBuildMode();
			try
			{
				Assert.DoesNotContain("Window " + catalog + "\n", Host.Frames(0));
				Assert.Contains("Window " + catalog + "\n", Host.Execute("click " + tool));
			}
			finally
			{
				Leave();
			}
		}
	
		// Buy mode comes up with the rooms and categories of BuyCatalog; a product dearer than the
		// funds is selected as unaffordable; once the hand tool picks it up, its preview comes up.
		[Fact]
		public void BuyModeShowsTheCatalogAndSelectsProductsAgainstTheFunds()
		{
			GameStandIn.Set("BuyModel.GetObjectCatalogName", "Sofa B");
			GameStandIn.Set("BuyModel.AvailableFunds", "150");
			GameStandIn.Set("BuyModel.GetShowBuyProduct", "true");
			GameStandIn.Set("HudModel.GetCurrentSimInfo.mName", "Ann");
			GameStandIn.Set("StoreUI.GetBBFeaturedStoreItems", new List<object> { Product("Chair A", 100), Product("Sofa B", 250) });
			try
			{
				int entered = Count("BuyModel.EnterBuyMode(7)");
				EnterBuyModeSettled();
				string screen = Host.Frames(Host.kFramesPerCommand);
				Assert.Equal(entered + 1, Count("BuyModel.EnterBuyMode(7)"));
				Assert.Equal(2, screen.Split('\n').Count(l => l.Trim() == "TabControl 0x0"));
				Host.Execute("click 0x5B17301");
				screen = Host.Execute("click 0x6E8E6D0");
				Assert.Contains("BuyModel.SetLastCategoryFilter(0, 1)", Calls());
				Assert.Contains("Text 0x22 \"§100\"", screen);
				Assert.Contains("Text 0x22 \"§250\"", screen);
				Host.Execute("pick 0x2102 0");
				Assert.Contains("BuyModel.SelectBuyProduct(Chair A, False)", Calls());
				Host.Execute("pick 0x2102 1");
				Assert.Contains("BuyModel.SelectBuyProduct(Sofa B, True)", Calls());
				// The game hands the hand tool the product picked; the preview shows half a second later.
				Assert.DoesNotContain("Window 0x6E23360", Host.Execute("call Sims3.SimIFace.World.HandToolPickUpProduct Picked 43"));
				System.Threading.Thread.Sleep(600);
				screen = Host.Frames(Host.kFramesPerCommand);
				Assert.Matches("Window 0x6E23360\n.*\n *Text 0x6E23362 \"Sofa B\"\n *Text 0x6E23363 \"§250\"", screen);
			}
			finally
			{
				Leave("BuyModel.GetObjectCatalogName", "BuyModel.AvailableFunds", "BuyModel.GetShowBuyProduct", "HudModel.GetCurrentSimInfo.mName", "StoreUI.GetBBFeaturedStoreItems");
			}
		}
	
		// A featured store item shows in the catalog by its name but cannot be placed: picking it selects
		// nothing to place, and nothing is bought.
		[Fact]
		public void FeaturedStoreItemStaysUnpaid()
		{
			GameStandIn.Set("Featured.Name", "Store Sofa");
			GameStandIn.Set("StoreUI.GetBBFeaturedStoreItems", new List<object> { GameStandIn.Create<Sims3.UI.Store.IFeaturedStoreItem>("Featured") });
			try
			{
				EnterBuyModeSettled();
				Host.Execute("click 0x5B17301");
				Assert.Contains("Text 0x21 \"Store Sofa\"", Host.Execute("click 0x6E8E6D0"));
				int presets = Count("BuyModel.SelectBuyPreset(null, False)");
				Host.Execute("pick 0x2102 0");
				Assert.Equal(presets + 1, Count("BuyModel.SelectBuyPreset(null, False)"));
				Assert.Equal(0, Count("StoreUI.PurchaseFeaturedStoreItem("));
			}
			finally
			{
				Leave("Featured.Name", "StoreUI.GetBBFeaturedStoreItems");
			}
		}

		// The catalog's product filter: checking the base game's cell leaves only the base game's products.
		[Fact]
		public void ProductFilterNarrowsTheCatalog()
		{
			GameStandIn.Set("BuyModel.GetShowBuyProduct", "true");
			GameStandIn.Set("Featured.Name", "Store Sofa");
			BuildBuyProduct baseGame = Product("Chair A", 100);
			baseGame.ProductResourceKey = new ResourceKey(1, 0, ResourceUtils.ProductVersionToGroupId(ProductVersion.BaseGame));
			GameStandIn.Set("StoreUI.GetBBFeaturedStoreItems", new List<object> { baseGame, GameStandIn.Create<Sims3.UI.Store.IFeaturedStoreItem>("Featured") });
			try
			{
				EnterBuyModeSettled();
				Host.Execute("click 0x5B17301");
				string screen = Host.Execute("click 0x6E8E6D0");
				Assert.Contains("\"Store Sofa\"", screen);
				Assert.Contains("\"§100\"", screen);
				string opened = Host.Execute("click 0x2202");
				Assert.Contains("CatalogProductFilter 0xB4EF550", opened);
				// The newest check box of the filter's cells is the last one, the base game's. A modal dialog
				// that another test left standing would take the click first: it is set aside meanwhile.
				WindowBase dialogs = UIManager.GetUITopWindow().GetChildByID((uint)UICategory.Dialogs, false);
				bool shown = dialogs.Visible;
				List<uint> modals = new List<uint>();
				for (uint modal = Host.NativeUI.GetModalWindow(); modal != 0; modal = Host.NativeUI.GetModalWindow())
				{
					Host.NativeUI.EndModal(modal);
					Host.NativeUI.DestroyWindow(modal);
					modals.Insert(0, modal);
				}
				dialogs.Visible = false;
				screen = Host.Execute("click 1");
				dialogs.Visible = shown;
				modals.ForEach(modal => Host.NativeUI.BeginModal(modal));
				Assert.DoesNotContain("\"Store Sofa\"", screen);
				Assert.Contains("\"§100\"", screen);
			}
			finally
			{
				Leave("BuyModel.GetShowBuyProduct", "Featured.Name", "StoreUI.GetBBFeaturedStoreItems");
			}
		}

		// The catalog's filters are what BuyModel remembers: a category's subcategory kept there comes
		// back selected when the category opens, and narrows the grid to that subcategory's products (the
		// engine's sofa, not its chair).
		[Fact]
		public void RememberedSubcategoryNarrowsTheGrid()
		{
			GameStandIn.Set("BuyModel.GetLastSubCategoryFilter", "true");
			GameStandIn.Set("BuyModel.GetLastSubCategoryFilter.value", "2");
			GameStandIn.Set("BuyModel.GetShowBuyProduct", "true");
			UserToolUtils.Products.Add(new BuildBuyProduct { CatalogName = "Chair A", Price = 100, BuyCategoryFlags = 1, BuildCategoryFlags = 1, BuySubCategoryFlags = 1 });
			UserToolUtils.Products.Add(new BuildBuyProduct { CatalogName = "Sofa B", Price = 250, BuyCategoryFlags = 1, BuildCategoryFlags = 1, BuySubCategoryFlags = 2 });
			try
			{
				EnterBuyModeSettled();
				Host.Execute("click 0x5B17301");
				string screen = Host.Execute("click 0x6E8E6D0");
				Assert.Contains("BuyModel.GetLastSubCategoryFilter(1, 0, 0) => true", Calls());
				Assert.Matches("TabContainer 0x2302\\n *TabControl 0x0\\n *Button 0x5C27460\\n *TabControl 0x0\\n *Button 0x5C27460\\n *TabControl 0x0\\n *Button 0x5C27460 \\[selected\\]", screen);
				Assert.StartsWith("StoreUI.GetBBFeaturedStoreItems(1, 4026531839, 2, ", Calls().Last(c => c.StartsWith("StoreUI.GetBBFeaturedStoreItems(")));
				Assert.Equal("BuyModel.SetLastSubCategoryFilter(1, 2, 18446744073709551615)", Calls().Last(c => c.StartsWith("BuyModel.SetLastSubCategoryFilter(")));
				Assert.Contains("Text 0x22 \"§250\"", screen);
				Assert.DoesNotContain("Text 0x22 \"§100\"", screen);
			}
			finally
			{
				UserToolUtils.Products.Clear();
				Leave("BuyModel.GetLastSubCategoryFilter", "BuyModel.GetLastSubCategoryFilter.value", "BuyModel.GetShowBuyProduct");
			}
		}

		// The sell panel comes up for the object the hand tool lifts (the button going down on it, then
		// the mouse moving), with the price the game offers for it; an object the game will not buy back
		// shows why instead of how to sell it. Selling it takes it out of the hand.
		[Theory]
		[InlineData("true", "Text 0x6E0C475", "Text 0x6E0C477")]
		[InlineData("false", "Text 0x6E0C477", "Text 0x6E0C475")]
		public void SellPanelShowsThePriceOfTheObjectLifted(string canSell, string shown, string hidden)
		{
			GameStandIn.Set("BuyModel.GetObjectCatalogName", "Old sofa");
			GameStandIn.Set("HudModel.CanSellObjs", canSell);
			GameStandIn.Set("HudModel.CanSellObjs.price", "75");
			GameStandIn.Set("UIManager.GetPickInfo.objectId", "42");
			try
			{
				EnterBuyModeSettled();
				Assert.DoesNotContain("Window 0x6E0C470", Host.Execute("mouse 0x34B248B down 100 100"));
				string screen = Host.Execute("mouse 0x34B248B move 120 120");
				Assert.Contains("Window 0x6E0C470", screen);
				Assert.Contains("Text 0x6E0C473 \"Old sofa\"", screen);
				Assert.Contains("Text 0x6E0C474 \"§75\"", screen);
				Assert.Contains(shown, screen);
				Assert.DoesNotContain(hidden, screen);
				Assert.DoesNotContain("Window 0x6E0C470", Host.Execute("click 0x6E0C472"));
				Assert.False(World.HandToolGetObjectHeld().IsValid);
			}
			finally
			{
				Leave("BuyModel.GetObjectCatalogName", "HudModel.CanSellObjs", "HudModel.CanSellObjs.price", "UIManager.GetPickInfo.objectId");
			}
		}

		private static void SetCollections()
		{
			GameStandIn.Set("BuyModel.CollectionInfo.CollectionData", "2");
			GameStandIn.Set("BuyModel.CollectionInfo.CollectionData.1.CollectionId", "11");
			GameStandIn.Set("BuyModel.CollectionInfo.CollectionData.1.CollectionName", "Kitchen");
			GameStandIn.Set("BuyModel.CollectionInfo.CollectionData.2.CollectionId", "12");
			GameStandIn.Set("BuyModel.CollectionInfo.CollectionData.2.CollectionName", "Garden");
		}

		private static readonly string[] kCollections = { "BuyModel.CollectionInfo.CollectionData", "BuyModel.CollectionInfo.CollectionData.1.CollectionId",
			"BuyModel.CollectionInfo.CollectionData.1.CollectionName", "BuyModel.CollectionInfo.CollectionData.2.CollectionId", "BuyModel.CollectionInfo.CollectionData.2.CollectionName" };

		// The collections catalog of buy mode: a new collection is named and saved; organizing keeps the
		// order of the two collections; the collection picker answers the second one picked.
		[Fact]
		public void CollectionDialogsOpenFromBuyModeAndSaveTheChange()
		{
			SetCollections();
			try
			{
				EnterBuyModeSettled();
				string screen = Host.Execute("click 0x5B706D1");
				Assert.Contains("Button 0x413", screen);
				Assert.DoesNotContain("Button 0x413 [disabled]", screen);
				// A new collection cannot be accepted without a name; cancelling drops it again.
				screen = Host.Execute("click 0x429");
				Assert.Contains("Button 0x22 \"OK\" [disabled]", screen);
				Assert.Single(UserToolUtils.CollectionNames);
				Host.Execute("click 35");
				Assert.Empty(UserToolUtils.CollectionNames);
				// The first collection, renamed, is saved under its id; the game's collections follow, so edited
				// again it shows its new name.
				Host.Execute("pick 0x412 0");
				Assert.Contains("TextEdit 0x24 \"Kitchen\"", Host.Execute("click 0x415"));
				Host.Execute("type 36 Pantry");
				Host.Execute("click 34");
				Assert.Equal("Pantry", UserToolUtils.CollectionNames[11]);
				Assert.Contains("TextEdit 0x24 \"Pantry\"", Host.Execute("click 0x415"));
				Host.Execute("click 35");
				Host.Execute("click 0x413");
				Host.Execute("click 2");
				Assert.Equal(new ulong[] { 11, 12 }, UserToolUtils.CollectionOrder);
				Host.Execute("call Sims3.UI.Controller.EditCollectionsDialog.Show Picked true");
				// The cells hold windows of ID 1 too: the dialog's grid is picked by its own ID.
				Host.Execute("pick 0x6000002 1");
				Host.Execute("click 2");
				Assert.Contains("Picked(12)", Calls());
			}
			finally
			{
				UserToolUtils.CollectionNames.Clear();
				UserToolUtils.CollectionOrder = new ulong[0];
				Leave(kCollections);
			}
		}

		// Blueprint mode shows the rooms of BlueprintCatalog, selects the blueprint picked, offers its
		// preview once the engine reports a blueprint on the lot, and exits through the model.
		[Fact]
		public void BlueprintModeSelectsABlueprintAndOffersItsPreview()
		{
			GameStandIn.Set("BuyModel.GetShowBuyProduct", "true");
			GameStandIn.Set("Picked.CatalogName", "Bedroom B");
			GameStandIn.Set("Picked.IsBlueprint", "true");
			GameStandIn.Set("World.HandToolPlacementValid", "false");
			UserToolUtils.Products.Add(new BuildBuyProduct { CatalogName = "Bedroom A", Price = 100, BuyCategoryFlags = 1, BuildCategoryFlags = 0x10000000, IsBlueprint = true });
			UserToolUtils.Products.Add(new BuildBuyProduct { CatalogName = "Bedroom B", Price = 250, BuyCategoryFlags = 1, BuildCategoryFlags = 0x10000000, IsBlueprint = true });
			try
			{
				int entered = Count("BuyModel.EnterBlueprintMode(7)");
				Host.Enter(Responder.GameSubState.BluePrint, 7);
				string screen = Host.Frames(Host.kFramesPerCommand);
				Assert.Equal(entered + 1, Count("BuyModel.EnterBlueprintMode(7)"));
				Assert.Equal(2, screen.Split('\n').Count(l => l.Trim() == "TabControl 0x0"));
				Assert.Contains("Text 0x5AC1602 \"§250\"", screen);
				Assert.Contains("Button 0x5AC1608 [disabled]", screen);
				Host.Execute("pick 0x2101 1");
				Assert.Contains("BuyModel.SelectBuyProduct(Bedroom B, False)", Calls());
				// The game hands the hand tool the blueprint picked; let go where it finds no room, it stays in hand.
				int placed = Count("Responder.SendBlueprintPlacedEvent()");
				Host.Execute("call Sims3.SimIFace.World.HandToolPickUpProduct Picked 51");
				Host.Execute("mouse 0x34B248B down 200 200");
				Assert.Contains("Button 0x5AC1608 [disabled]", Host.Execute("mouse 0x34B248B up 200 200"));
				GameStandIn.Set("World.HandToolPlacementValid", "true");
				Host.Execute("mouse 0x34B248B down 200 200");
				Assert.Contains("Button 0x5AC1608\n", Host.Execute("mouse 0x34B248B up 200 200"));
				Assert.Equal(placed + 1, Count("Responder.SendBlueprintPlacedEvent()"));
				// With the blueprint on the lot, the mode's back button asks first; deleting it leaves.
				Assert.Contains("Button 0x3 \"Ui/Caption/Blueprint/LeaveDialog:Delete\"", Host.Execute("click 0x8FDFFA04"));
				Host.Execute("click 3");
				Assert.Contains("BuyModel.ExitBlueprintMode()", Calls());
			}
			finally
			{
				UserToolUtils.Products.Clear();
				Leave("BuyModel.GetShowBuyProduct", "Picked.CatalogName", "Picked.IsBlueprint", "World.HandToolPlacementValid");
			}
		}
	
		// The design tool in buy mode, as far as it goes here: buy mode brings the build/buy compositor up, its design
		// button turns it on for the next object picked, and the hand tool turns it off.
		[Fact]
		public void DesignButtonTurnsTheCompositorOnAndTheHandToolOff()
		{
			try
			{
				EnterBuyModeSettled();
				Assert.False(BBCompositorManager.Instance.CompositorEnabled);
				int entered = Count("BuyModel.OnEnteredDesignMode()");
				Assert.Contains("Button 0x5B70760 [selected]", Host.Execute("click 0x5B70760"));
				Assert.Equal(entered + 1, Count("BuyModel.OnEnteredDesignMode()"));
				Assert.True(BBCompositorManager.Instance.CompositorEnabled);
				Assert.Contains("Button 0x5B70640 [selected]", Host.Execute("click 0x5B70640"));
				Assert.False(BBCompositorManager.Instance.CompositorEnabled);
			}
			finally
			{
				Leave();
			}
		}

		private static readonly string[] kDesignAnswers = { "UIManager.GetPickInfo.objectId", "UIManager.GetPickInfo.objectType", "ObjectDesigner.GetObjectDesignPreset",
			"Pattern.Patterns", "Pattern.Patterns.1.Name", "Pattern.Patterns.1.Category", "Pattern.Patterns.1.Key.InstanceId", "Pattern.Patterns.2.Name", "Pattern.Patterns.2.Category", "Pattern.Patterns.2.Key.InstanceId" };

		// The design of object 42 as the engine gives it: one fabric pattern ("Plain").
		private const string kChairDesign = "<preset><complate name='Chair'><pattern variable='Pattern A' name='Plain' category='Fabric' key='0:0:4'/></complate></preset>";

		// Object 42 with its design, and the engine's two fabric patterns.
		private static void SetDesign()
		{
			GameStandIn.Set("ObjectDesigner.GetObjectDesignPreset", kChairDesign);
			GameStandIn.Set("Pattern.Patterns", "2");
			string[] names = { "Dots", "Stripes" };
			for (int i = 1; i <= 2; i++)
			{
				GameStandIn.Set("Pattern.Patterns." + i + ".Name", names[i - 1]);
				GameStandIn.Set("Pattern.Patterns." + i + ".Category", "Fabric");
				GameStandIn.Set("Pattern.Patterns." + i + ".Key.InstanceId", (4 + i).ToString());
			}
		}

		// Buy mode over the live-mode world, its design tool on, the mouse going down on object 42.
		private static string DesignObject()
		{
			GameStandIn.Set("UIManager.GetPickInfo.objectId", "42");
			GameStandIn.Set("UIManager.GetPickInfo.objectType", ((uint)ScenePickObjectType.Object).ToString());
			Host.Enter(Responder.GameSubState.LiveMode, 0);
			Host.Frames(Host.kFramesPerCommand);
			EnterBuyModeSettled();
			Host.Execute("click 0x5B70760");
			Host.Execute("mouse 0x34B248B down");
			Host.Execute("mouse 0x34B248B up");
			// Design mode starts on a task of its own, a frame later.
			return Host.Frames(Host.kFramesPerCommand);
		}

		// In buy mode: the design tool's click on a designable object brings the compositor up on it,
		// the engine's patterns of its fabric in the bin beside its current one; picking the second puts it
		// on the object, and closing commits it to the object and ends the design.
		[Fact]
		public void DesignToolOnAnObjectShowsItsPatterns()
		{
			SetDesign();
			try
			{
				string screen = DesignObject();
				Assert.Matches("CASCompositorController 0x0\\n *Window 0x12000\\n *ItemGrid 0x12001\\n *Grid 0x6000002\\n( *Window 0x0\\n *CustomContentIcon 0x22\\n){3} *Scrollbar", screen);
				Assert.Contains("LocalizationModel.LocalizeString(\"Ui/Caption/CreateAStyle:Leather\", [])", Calls());
				Assert.Equal(42ul, ObjectDesigner.CurrentObject.Value);
				// The pick puts the pattern on the object; closing commits it, ends the design and goes back to the design tool.
				Host.Execute("pick 0x12001 1");
				string stripes = "<pattern variable=\"Pattern A\" name=\"Stripes\" category=\"Fabric\"";
				Assert.Contains(stripes, ObjectDesigner.GetObjectDesignPreset(new ObjectGuid(42)));
				Assert.DoesNotContain("CASCompositorController 0x0", Host.Execute("click 0x1200A"));
				Assert.False(ObjectDesigner.CurrentObject.IsValid);
				Assert.Contains(stripes, ObjectDesigner.GetObjectDesignPreset(new ObjectGuid(42)));
			}
			finally
			{
				// The engine's undo takes the committed design off the object again.
				UserToolUtils.UserToolGeneric(100, ResourceKey.kInvalidResourceKey);
				Leave(kDesignAnswers);
			}
		}

		// Cancelling a changed design asks first, then the commit is undone: the object gets its old pattern back.
		[Fact]
		public void DesignToolOnAnObjectCancelRestoresItsDesign()
		{
			SetDesign();
			try
			{
				DesignObject();
				Host.Execute("pick 0x12001 1");
				Assert.Contains("name=\"Stripes\"", ObjectDesigner.GetObjectDesignPreset(new ObjectGuid(42)));
				Assert.Contains("Text 0x1 \"Ui/Caption/CreateAStyle:ConfirmCancelPrompt\"", Host.Execute("click 0x12015"));
				Assert.DoesNotContain("CASCompositorController 0x0", Host.Execute("click 2"));
				Assert.Equal(kChairDesign, ObjectDesigner.GetObjectDesignPreset(new ObjectGuid(42)));
			}
			finally
			{
				Leave(kDesignAnswers);
			}
		}

		// An object without a design says there is nothing to design, and no compositor comes up.
		[Fact]
		public void DesignToolOnAnObjectWithoutADesignSaysSo()
		{
			try
			{
				string screen = DesignObject();
				Assert.Contains("Text 0x1 \"Ui/Feedback/BuildBuy/Errors:DesignModeNothingHereToDesign\"", screen);
				Assert.DoesNotContain("CASCompositorController 0x0", screen);
				Assert.DoesNotContain("DesignModeNothingHereToDesign", Host.Execute("click 2"));
			}
			finally
			{
				Leave(kDesignAnswers);
			}
		}
	}
}
