using System;
using System.Linq;
using Sims3.Game;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Xunit;

namespace Sims3.UI.Tests
{
	// Create-a-Pet, Create-a-Bot and the in-world CAS variants, each brought up from its game state.
	[Collection("UI")]
	public class CasVariantsTests : IDisposable
	{
		public CasVariantsTests()
		{
			Host.Boot();
		}

		public void Dispose()
		{
			Host.Enter(Responder.GameSubState.None, 0);
			Host.NativeUI.SetCursorPosition(new Vector2(-1f, -1f));
			Host.Frames(10);
			foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith("CASModel.") || k.StartsWith("KeySearch.") || k.StartsWith("SimOutfit.") || k.StartsWith("Simulator.")).ToList())
			{
				GameStandIn.Answers.Remove(key);
			}
		}

		private static string[] CallsSince(int start)
		{
			lock (GameStandIn.Calls)
			{
				return GameStandIn.Calls.Skip(start).ToArray();
			}
		}

		private static int CallCount()
		{
			lock (GameStandIn.Calls)
			{
				return GameStandIn.Calls.Count;
			}
		}

		// Create-a-Pet for a species whose breeds sheet lists two breeds; the screen of the breeds sheet.
		private static string OpenBreeds(string species, string first, string second)
		{
			GameStandIn.Set("CASModel.Species", species);
			GameStandIn.Set("CASModel.GetPetBreeds", "2");
			GameStandIn.Set("CASModel.GetPetBreeds.1.BreedOutfitName", first);
			GameStandIn.Set("CASModel.GetPetBreeds.1.BreedLocKey", "Breeds:" + first);
			GameStandIn.Set("CASModel.GetPetBreeds.2.BreedOutfitName", second);
			GameStandIn.Set("CASModel.GetPetBreeds.2.BreedLocKey", "Breeds:" + second);
			Assert.Contains("CAPPetSheet", Host.Execute("state CASFullMode"));
			return Host.Execute("click 0x777001");
		}

		// The key of a breed's outfit, as the breeds sheet asks the model for it.
		private static ResourceKey BreedKey(string name)
		{
			return ResourceKey.CreateOutfitKey(name, ResourceUtils.ProductVersionToGroupId(ProductVersion.EP5));
		}

		// The dresser shows the outfits of the category picked; add and remove reach the model.
		[Fact]
		public void DresserAddsAndRemovesOutfitsOfTheCategoryShown()
		{
			GameStandIn.Set("CASModel.GetOutfits", "2");
			string screen = Host.Execute("state CASDresserMode");
			Assert.Contains("CASDresserSheet", screen);
			screen = Host.Execute("click 0x777001");
			Assert.Contains("CASDresserClothing", screen);
			Assert.Contains("\"Outfit 2\"", screen);
			int start = CallCount();
			Host.Execute("click 0x5DA4D08");
			Host.Execute("click 0x5DBC503");
			Host.Execute("click 0x5DBC513");
			string[] calls = CallsSince(start);
			Assert.Contains("CASModel.RequestAddSelectOutfit(" + OutfitCategories.Formalwear + ")", calls);
			Assert.Contains("CASModel.RequestRemoveOutfit(" + OutfitCategories.Formalwear + ", 1, True)", calls);
		}

		// A category keeps one to three outfits: with one the delete button is disabled, with three the add button.
		[Theory]
		[InlineData("1", "0x5DBC512", "Delete", "CASModel.RequestRemoveOutfit")]
		[InlineData("3", "0x5DA4D08", "Add outfit", "CASModel.RequestAddSelectOutfit")]
		public void DresserKeepsOneToThreeOutfits(string outfits, string button, string caption, string request)
		{
			GameStandIn.Set("CASModel.GetOutfits", outfits);
			Host.Execute("state CASDresserMode");
			Host.Execute("click 0x777000");
			int start = CallCount();
			string screen = Host.Execute("click " + button);
			Assert.Contains("Nothing took", screen);
			Assert.Contains("Button " + button + " \"" + caption + "\" [disabled]", screen);
			Assert.DoesNotContain(CallsSince(start), c => c.StartsWith(request));
		}

		// Create-a-Bot comes up on the bot sheet; its random button asks the model for a random robot,
		// and the head button opens the head sheet with its part selection.
		[Fact]
		public void CreateABotComesUpAndRandomizesTheRobot()
		{
			GameStandIn.Set("CASModel.CASMode", "CreateABot");
			string screen = Host.Execute("state CASFullMode");
			Assert.Contains("CABBotSheet", screen);
			int start = CallCount();
			Host.Execute("click 0x7770B2");
			Assert.Contains("CASModel.RequestRandomizeRobot()", CallsSince(start));
			screen = Host.Execute("click 0x777001");
			Assert.Matches("CABHeadSheet 0x0\\n(.*\\n)*? *CABPartSelection", screen);
		}

		// Each part sheet of Create-a-Bot lists the model's two robot parts of its body type, one row each;
		// a mouse press on the second row's design adds that part.
		[Theory]
		[InlineData("0x777001", "Hair")]
		[InlineData("0x777002", "UpperBody")]
		[InlineData("0x777003", "LowerBody")]
		[InlineData("0x777004", "Shoes")]
		public void BotPartSheetAddsTheSecondPart(string button, string bodyType)
		{
			uint group = ResourceUtils.ProductVersionToGroupId(ProductVersion.EP11);
			GameStandIn.Set("CASModel.CASMode", "CreateABot");
			GameStandIn.Set("CASModel.GetVisibleCASParts", "2");
			for (int i = 1; i <= 2; i++)
			{
				string part = "CASModel.GetVisibleCASParts." + i;
				GameStandIn.Set(part + ".Type", "Sims3.SimIFace.CAS.CASPart");
				GameStandIn.Set(part + ".Key.GroupId", group.ToString());
				GameStandIn.Set(part + ".Key.InstanceId", "0x2" + i);
				GameStandIn.Set("Simulator.LoadXMLString.0x2" + i, "<preset/>");
				GameStandIn.Set(part + ".CategoryFlags", "524288");
				GameStandIn.Set(part + ".BodyType", bodyType);
			}
			try
			{
				Host.Execute("state CASFullMode");
				string screen = Host.Execute("click " + button);
				Assert.Equal(2, screen.Split("CASClothingRow").Length - 1);
				int start = CallCount();
				Host.Execute("mouse 0x51 down");
				Host.Execute("mouse 0x51 up");
				Assert.Contains(CallsSince(start), c => c.StartsWith("CASModel.RequestAddCASPart({Key=" + new ResourceKey(0x22, 0, group) + ", BodyType=" + bodyType));
			}
			finally
			{
				// The stand-in keeps the parts it built; they are built again plain, so later tests' parts are no robot parts.
				for (int i = 1; i <= 2; i++)
				{
					string part = "CASModel.GetVisibleCASParts." + i;
					GameStandIn.Set(part + ".Key.GroupId", "0");
					GameStandIn.Set(part + ".CategoryFlags", "0");
					GameStandIn.Set(part + ".BodyType", BodyTypes.None.ToString());
					GameStandIn.Build(typeof(CASPart), part);
				}
			}
		}

		// The bot's basics sheet (shown for a male bot) sets the gender and voice picked.
		[Fact]
		public void BotBasicsSetGenderAndVoice()
		{
			GameStandIn.Set("CASModel.CASMode", "CreateABot");
			GameStandIn.Set("CASModel.Gender", "Male");
			Host.Execute("state CASFullMode");
			string screen = Host.Execute("click 0x777000");
			Assert.Contains("CABBasicsSheet", screen);
			int start = CallCount();
			Host.Execute("click 0x5DB9704");
			Host.Execute("click 0x8000003");
			string[] calls = CallsSince(start);
			Assert.Contains("CASModel.Gender = " + CASAgeGenderFlags.Female, calls);
			Assert.Contains("CASModel.VoiceVariation = " + VoiceVariationType.High, calls);
		}

		// In Create-a-Bot the puck's load button opens the load-robot sheet, which lists the model's two
		// saved robots; choosing the second asks the model to load it.
		[Fact]
		public void LoadRobotLoadsTheSecondRobotChosen()
		{
			GameStandIn.Set("CASModel.CASMode", "CreateABot");
			GameStandIn.Set("CASModel.SimDescriptions", "2");
			GameStandIn.Set("CASModel.GetOccultTypeFromKey", "Robot");
			GameStandIn.Set("CASModel.GetSimOutfitFromSimDescriptionKey.key.InstanceId", "0x21");
			string[] genders = { "Male", "Female" };
			for (int i = 1; i <= 2; i++)
			{
				GameStandIn.Set("CASModel.SimDescriptions." + i + ".Type", typeof(ResourceKey).FullName);
				GameStandIn.Set("CASModel.SimDescriptions." + i + ".InstanceId", (0x20 + i).ToString());
				GameStandIn.Set("CASModel.GetSimDescription(" + new ResourceKey((ulong)(0x20 + i), 0, 0) + ", kInvalid)", "Bot" + i);
				GameStandIn.Set("Bot" + i + ".Gender", genders[i - 1]);
				GameStandIn.Set("Bot" + i + ".IsValid", "true");
			}
			try
			{
				Host.Execute("state CASFullMode");
				string screen = Host.Execute("click 0x05DBA006");
				Assert.Contains("CABLoadRobot 0x0", screen);
				Assert.Equal(2, screen.Split("CustomContentIcon 0x23").Length - 1);
				int start = CallCount();
				Host.Execute("pick 0x5DA9805 1");
				Assert.Contains("CASModel.RequestLoadSim(Bot2, True)", CallsSince(start));
				// The model tells the sheet the robot is loaded, which ends its busy cursor.
				GameStandIn.Raise("CASModel.OnSimLoaded");
				Host.Frames(2);
			}
			finally
			{
				foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith("Bot")).ToList())
				{
					GameStandIn.Answers.Remove(key);
				}
			}
		}

		// A robot whose description is not valid loads nothing and leaves the sheet free for the next
		// choice; a robot deleted leaves the grid.
		[Fact]
		public void LoadRobotSkipsAnInvalidRobotAndDropsADeletedOne()
		{
			GameStandIn.Set("CASModel.CASMode", "CreateABot");
			GameStandIn.Set("CASModel.SimDescriptions", "2");
			GameStandIn.Set("CASModel.GetOccultTypeFromKey", "Robot");
			GameStandIn.Set("CASModel.GetSimOutfitFromSimDescriptionKey.key.InstanceId", "0x21");
			for (int i = 1; i <= 2; i++)
			{
				GameStandIn.Set("CASModel.SimDescriptions." + i + ".Type", typeof(ResourceKey).FullName);
				GameStandIn.Set("CASModel.SimDescriptions." + i + ".InstanceId", (0x20 + i).ToString());
				GameStandIn.Set("CASModel.GetSimDescription(" + new ResourceKey((ulong)(0x20 + i), 0, 0) + ", kInvalid)", "Bot" + i);
				GameStandIn.Set("Bot" + i + ".Gender", "Male");
			}
			GameStandIn.Set("Bot2.IsValid", "true");
			try
			{
				Host.Execute("state CASFullMode");
				Host.Execute("click 0x05DBA006");
				Host.Execute("pick 0x5DA9805 0");
				int start = CallCount();
				Host.Execute("pick 0x5DA9805 1");
				Assert.Contains("CASModel.RequestLoadSim(Bot2, True)", CallsSince(start));
				GameStandIn.Raise("CASModel.OnSimLoaded");
				Host.Frames(2);
				Host.Execute("click 0x5DA9802");
				Assert.Equal(1, Host.Execute("click 2").Split("CustomContentIcon 0x23").Length - 1);
			}
			finally
			{
				foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith("Bot")).ToList())
				{
					GameStandIn.Answers.Remove(key);
				}
			}
		}

		// Each in-world variant comes up on its own sheet, tattoo and face surgery through the facial details.
		[Theory]
		[InlineData("CASMirrorMode", "CASMirrorSheet")]
		[InlineData("CASStylistMode", "CASStylistSheet")]
		[InlineData("CASTattooMode", "CASTattoo 0x0")]
		[InlineData("CASSurgeryFaceMode", "CASHeadEars 0x0")]
		[InlineData("CASSurgeryBodyMode", "CASPlasticSurgeryBodySheet")]
		public void InWorldVariantComesUpOnItsSheet(string state, string sheet)
		{
			GameStandIn.Set("CASModel.SecondaryNormalMapWeights", "2");
			string screen = Host.Execute("state " + state);
			Assert.Contains(sheet, screen);
		}

		// The stylist's clothing button hands over to the dresser once the stylist sheet has glided away.
		[Fact]
		public void StylistClothingOpensTheDresser()
		{
			Host.Execute("state CASStylistMode");
			string screen = Host.Execute("click 0x9508702");
			Assert.Contains("CASDresserSheet", screen);
			Assert.DoesNotContain("CASStylistSheet", screen);
		}

		// Plastic surgery of the body: moving the thin/heavy slider left of centre asks the model for a thinner body.
		[Fact]
		public void BodySurgerySliderReachesTheMorphRequest()
		{
			GameStandIn.Set("CASModel.SecondaryNormalMapWeights", "2");
			string screen = Host.Execute("state CASSurgeryBodyMode");
			Assert.Contains("Slider 0x5DB9715", screen);
			int start = CallCount();
			Host.Execute("slide 0x5DB9715 64");
			Assert.Contains("CASModel.RequestMorphThinFat(0.5, 0, False)", CallsSince(start));
		}

		// Plastic surgery of the face: the chin lists the engine's two chin sliders; moving the two-way one
		// left of centre asks the model for its second blend.
		[Fact]
		public void FaceSurgerySliderReachesTheBlendRequest()
		{
			string search = "KeySearch.0xB52F5055";
			GameStandIn.Set(search, "2");
			for (int i = 1; i <= 2; i++)
			{
				string unit = "BlendUnit.0x2" + i;
				GameStandIn.Set(search + "." + i + ".InstanceId", "0x2" + i);
				GameStandIn.Set(unit + ".Region", "HeadEars");
				GameStandIn.Set(unit + ".Category", "Chin");
				GameStandIn.Set(unit + ".LocalizationKey", "0x5" + i);
				GameStandIn.Set(unit + ".SortIndex", i.ToString());
				GameStandIn.Set(unit + ".FacialBlendResourceKeys", i.ToString());
				GameStandIn.Set(unit + ".FacialBlendResourceKeys.1.InstanceId", "0x31");
				GameStandIn.Set(unit + ".FacialBlendResourceKeys.2.InstanceId", "0x32");
			}
			GameStandIn.Set("BlendUnit.0x22.Bidirectional", "True");
			try
			{
				Host.Execute("state CASSurgeryFaceMode");
				string screen = Host.Execute("click 98284290");
				Assert.Equal(2, screen.Split("Slider 0x4").Length - 1);
				int start = CallCount();
				Host.Execute("slide 0x5DBBB31/4 -64");
				Assert.Contains(CallsSince(start), c => c.StartsWith("CASModel.RequestSetDualBlendAmount(") && c.EndsWith(", 0, 0.25)"));
			}
			finally
			{
				foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith(search) || k.StartsWith("BlendUnit.")).ToList())
				{
					GameStandIn.Answers.Remove(key);
				}
			}
		}

		// The save-uniform command opens the uniform dialog; Save hands the model the title and the components chosen.
		[Fact]
		public void UniformDialogSavesTheComponentsChosen()
		{
			Host.Execute("state CASDresserMode");
			GameStandIn.Set("UniformArgs", "1");
			GameStandIn.Set("UniformArgs.1", "Police");
			string screen = Host.Execute("call Sims3.UI.CAS.CASController.OnSaveUniformCommand UniformArgs");
			Assert.Contains("CASUniformDialog", screen);
			Host.Execute("click 0xABABAB12");
			int start = CallCount();
			screen = Host.Execute("click 0xABABAB00");
			Assert.DoesNotContain("CASUniformDialog", screen);
			Assert.Contains("CASModel.RequestSaveUniform(\"Police\", " + (1UL << 62) + ")", CallsSince(start));
			GameStandIn.Answers.Remove("UniformArgs");
			GameStandIn.Answers.Remove("UniformArgs.1");
		}

		// Create-a-Pet comes up on the pet sheet for a cat; the breeds sheet lists the model's two breeds,
		// and picking the second asks the model for that breed's outfit.
		[Fact]
		public void CreateAPetSetsTheBreedPicked()
		{
			string screen = OpenBreeds("Cat", "Siamese", "Persian");
			Assert.Contains("CAPBreeds", screen);
			int start = CallCount();
			Host.Execute("pick 0xB5B95102 1");
			Assert.Contains("CASModel.RequestSetBreed(" + BreedKey("Persian") + ")", CallsSince(start));
		}

		// For a dog the breeds sheet offers little and big dogs; a breed picked from the other size asks the
		// model for that species and breed together.
		[Fact]
		public void BreedOfTheOtherDogSizeChangesTheSpeciesToo()
		{
			string screen = OpenBreeds("Dog", "Beagle", "Pug");
			Assert.Contains("Button 0xB5B95112 \"Big dog\" [selected]", screen);
			int start = CallCount();
			Host.Execute("click 0xB5B95111");
			Host.Execute("pick 0xB5B95102 1");
			string[] calls = CallsSince(start);
			Assert.Contains("CASModel.GetPetBreeds(" + CASAgeGenderFlags.LittleDog + ") => 2", calls);
			Assert.Contains("CASModel.RequestSpeciesAndBreed(" + CASAgeGenderFlags.LittleDog + ", " + BreedKey("Pug") + ")", calls);
		}

		// The coat sheet: the coat worn matches none listed, so Save coat is offered and saves the coat components.
		[Fact]
		public void CoatSheetSavesTheCoat()
		{
			GameStandIn.Set("CASModel.Species", "Dog");
			Host.Execute("state CASFullMode");
			string screen = Host.Execute("click 0x777004");
			Assert.Contains("CAPCoat", screen);
			int start = CallCount();
			Host.Execute("click 0x05DBB90C");
			Assert.Contains("CASModel.RequestSaveUserUniform(27021597764222976)", CallsSince(start));
		}

		// The coat sheet lists the engine's two dog outfits whose components are a coat's; picking the second
		// sets that coat on the model.
		[Fact]
		public void CoatSheetSetsTheCoatPicked()
		{
			GameStandIn.Set("CASModel.Species", "Dog");
			GameStandIn.Set("KeySearch.0xDEA2951C", "2");
			for (int i = 1; i <= 2; i++)
			{
				GameStandIn.Set("KeySearch.0xDEA2951C." + i + ".InstanceId", "0x2" + i);
				GameStandIn.Set("KeySearch.0xDEA2951C." + i + ".GroupId", "0x400");
				GameStandIn.Set("SimOutfit.0x2" + i + ".GetComponents", "0x0060000000000000");
			}
			Host.Execute("state CASFullMode");
			string screen = Host.Execute("click 0x777004");
			Assert.Matches("ItemGrid 0x5DBCF21\n *Grid 0x6000002\n( *Window 0x0\n *CustomContentIcon 0x23\n){2} *Scrollbar", screen);
			int start = CallCount();
			Host.Execute("pick 0x5DBCF21 1");
			Assert.Contains("CASModel.RequestSetCoat(" + new ResourceKey(0x22, 0, 0x400) + ", True)", CallsSince(start));
		}

		// The advanced coat painter lists the worn pelt layers; a colour preset picked is committed to the
		// selected layer, a copied layer is added, and a layer dragged onto an insertion mark is moved.
		[Fact]
		public void CoatPainterCommitsAddsAndMovesLayers()
		{
			string[] bodyTypes = { "PeltLayer", "Paint", "Paint" };
			GameStandIn.Set("CASModel.Species", "Dog");
			for (int i = 1; i <= 3; i++)
			{
				string part = "CASModel.GetWornParts(PeltLayer)." + i;
				GameStandIn.Set(part + ".Key.InstanceId", (0x10 + i).ToString());
				GameStandIn.Set(part + ".Key.GroupId", "2");
				GameStandIn.Set(part + ".BodyType", bodyTypes[i - 1]);
			}
			GameStandIn.Set("CASModel.GetWornParts(PeltLayer)", "3");
			GameStandIn.Set("CASModel.GetDesignPresetEntry.key", "Spots");
			GameStandIn.Set("CASModel.GetDesignPresetEntry.value", "1");
			GameStandIn.Set("CASModel.GetDesignPresetEntry.value.1.Key", "Spots");
			GameStandIn.Set("CASModel.GetDesignPresetEntry.value.1.Name", "Spots");
			GameStandIn.Set("CASModel.GetMakeupColorPresets", "2");
			GameStandIn.Set("CASModel.GetMakeupColorPresets.1.InstanceId", "33");
			GameStandIn.Set("CASModel.GetMakeupColorPresets.2.InstanceId", "34");
			Host.Execute("state CASFullMode");
			Host.Execute("click 0x777004");
			string screen = Host.Execute("click 0x5DBB90D");
			Assert.Contains("CAPCCMAdvanced", screen);
			screen = Host.Execute("raise CASModel.OnSimOutfitCategoryChanged Everyday");
			Assert.Equal(3, screen.Split("Button 0x104").Length - 1);
			string layer = "{Key=" + new ResourceKey(0x11, 0, 2) + ", BodyType=PeltLayer";
			int start = CallCount();
			Host.Execute("pick 0xBDFA105 1");
			Host.Execute("click 0xBDFA102");
			Host.Execute("mouse 0xBDFA101/0x6000002 down 10 90");
			Host.Execute("mouse 0x6000002 move 200 300");
			Host.Execute("mouse 0xBDFA123 move 150 240");
			Host.Execute("mouse 0xBDFA123 up 150 240");
			string[] calls = CallsSince(start);
			Assert.Contains(calls, c => c.StartsWith("CASModel.RequestCommitPresetToPart(" + layer) && c.EndsWith(", \"<preset><complate name=\"Spots\" /></preset>\", True)"));
			Assert.Contains(calls, c => c.StartsWith("CASModel.RequestMovePeltLayer({Key="));
			Assert.Contains(calls, c => c.StartsWith("CASModel.RequestAddPeltLayer(" + layer));
		}

		// A horse gets its own buttons on the pet sheet; in tack mode its accessories sheet shows the
		// horse's outfit tabs, and picking the second (Bridle) switches the outfit category.
		[Fact]
		public void HorseTackPicksTheBridleTab()
		{
			GameStandIn.Set("CASModel.Species", "Horse");
			GameStandIn.Set("CASModel.OutfitCategory", "Everyday");
			string screen = Host.Execute("state CASFullMode");
			Assert.Contains("Window 0x777023", screen);
			Assert.DoesNotContain("Window 0x777024", screen);
			screen = Host.Execute("state CASTackMode");
			Assert.Contains("CAPTackCollarSheet", screen);
			screen = Host.Execute("click 0x054CA222");
			Assert.Contains("Button 0x7CECE611 \"Everyday\"", screen);
			int start = CallCount();
			screen = Host.Execute("click 0x7CECE612");
			Assert.Contains("Button 0x7CECE612 \"Bridle\" [selected]", screen);
			Assert.Contains("CASModel.OutfitCategory = " + OutfitCategories.Bridle, CallsSince(start));
		}

		// A horse's coat sheet offers mane, tail and hooves; the mane opens its colouring sheet.
		[Fact]
		public void HorseCoatOpensTheManeSheet()
		{
			GameStandIn.Set("CASModel.Species", "Horse");
			Host.Execute("state CASFullMode");
			string screen = Host.Execute("click 0x777004");
			Assert.Contains("Button 0x5DB9C0C \"Hooves\"", screen);
			screen = Host.Execute("click 0x05DB9C09");
			Assert.Contains("Button 0x5DB9C09 \"Mane\" [selected]", screen);
			Assert.Contains("CAPColoringTMH", screen);
		}

		// The pet face sheets (face and body, eyes, snout) list the model's two presets for their region;
		// the second picked is set on the pet at full strength.
		[Theory]
		[InlineData("0x40F22210", "0x218491F2")]
		[InlineData("0x40F22212", "0x9D82E71")]
		[InlineData("0x40F22213", "0x8AA8B201")]
		public void PetFaceSheetSetsTheSecondPresetPicked(string tab, string grid)
		{
			GameStandIn.Set("CASModel.Species", "Dog");
			GameStandIn.Set("CASModel.GetPresetBlendsForRegion", "2");
			for (int i = 1; i <= 2; i++)
			{
				GameStandIn.Set("CASModel.GetPresetBlendsForRegion." + i + ".Type", typeof(CompoundBlend).FullName);
				GameStandIn.Set("CASModel.GetPresetBlendsForRegion." + i + ".key.InstanceId", (0x30 + i).ToString());
			}
			GameStandIn.Set("CASModel.GetWornParts(EyeColor)", "1");
			GameStandIn.Set("CASModel.GetWornParts(EyeColor).1.Key.InstanceId", "0x41");
			Host.Execute("state CASFullMode");
			Host.Execute("click 0x777002");
			string screen = Host.Execute("click " + tab);
			Assert.Equal(2, screen.Split("CustomContentIcon 0x23").Length - 1);
			int start = CallCount();
			Host.Execute("pick " + grid + " 1");
			Assert.Contains("CASModel.RequestSetBlendAmount(CASModel.GetPresetBlendsForRegion.2(), 1)", CallsSince(start));
		}

		// The advanced face and body editor opened from the face sheet shows the eyes' two colour presets
		// when the eyes are picked on its map; the second picked is committed to the worn eye colour part.
		[Fact]
		public void AdvancedPetEditorCommitsTheSecondEyeColourPreset()
		{
			GameStandIn.Set("CASModel.Species", "Dog");
			GameStandIn.Set("CASModel.GetWornParts(EyeColor)", "1");
			GameStandIn.Set("CASModel.GetWornParts(EyeColor).1.Key.InstanceId", "0x41");
			GameStandIn.Set("CASModel.GetVisibleCASParts(EyeColor)", "1");
			GameStandIn.Set("CASModel.GetVisibleCASParts(EyeColor).1.Type", typeof(CASPart).FullName);
			GameStandIn.Set("CASModel.GetVisibleCASParts(EyeColor).1.Key.InstanceId", "0x41");
			GameStandIn.Set("CASUtils.PartDataGetPreset", "2");
			GameStandIn.Set("CASUtils.PartDataGetPreset.1", "<preset>Green</preset>");
			GameStandIn.Set("CASUtils.PartDataGetPreset.2", "<preset>Blue</preset>");
			try
			{
				Host.Execute("state CASFullMode");
				Host.Execute("click 0x777002");
				Host.Execute("click 0x40F22210");
				Assert.Contains("CAPFBDAdvanced 0x0", Host.Execute("click 0x218491F3"));
				Host.Execute("click 0x3D01013");
				string screen = Host.Execute("click 9");
				Assert.Contains("Text 0x3D01016 \"Eyes\"", screen);
				Assert.Equal(2, screen.Split("CustomContentIcon 0x21").Length - 1);
				int start = CallCount();
				Host.Execute("pick 0x3D01081 1");
				Assert.Contains(CallsSince(start), c => c.StartsWith("CASModel.RequestCommitPresetToPart({Key=" + new ResourceKey(0x41, 0, 0)) && c.EndsWith(", \"<preset>Blue</preset>\")"));
			}
			finally
			{
				GameStandIn.Answers.Remove("CASUtils.PartDataGetPreset");
				GameStandIn.Answers.Remove("CASUtils.PartDataGetPreset.1");
				GameStandIn.Answers.Remove("CASUtils.PartDataGetPreset.2");
			}
		}

		// The advanced face and body editor wears a temporary everyday outfit; a species change while it is
		// open keeps the outfit worn before, which the back button puts on again.
		[Fact]
		public void AdvancedPetEditorRestoresTheOutfitAfterASpeciesChange()
		{
			GameStandIn.Set("CASModel.Species", "Dog");
			GameStandIn.Set("CASModel.OutfitCategory", "Naked");
			GameStandIn.Set("CASModel.OutfitIndex", "2");
			Host.Execute("state CASFullMode");
			Host.Execute("click 0x777002");
			Host.Execute("click 0x40F22210");
			Assert.Contains("CAPFBDAdvanced 0x0", Host.Execute("click 0x218491F3"));
			GameStandIn.Set("CASModel.OutfitCategory", "Everyday");
			GameStandIn.Set("CASModel.OutfitIndex", "0");
			Host.Execute("raise CASModel.OnSimSpeciesChanged Dog");
			int start = CallCount();
			Host.Execute("click 0x05DBA031");
			Assert.Contains("CASModel.RequestStateOutfit(" + OutfitCategories.Naked + ", 2, null)", CallsSince(start));
		}

		// A colour picker's swatch from the engine: red, then green, the rest black.
		private static void SetSwatch()
		{
			GameStandIn.Set("UIManager.GetColorPickerSwatches", "100");
			GameStandIn.Set("UIManager.GetColorPickerSwatches.1", "0xFFFF0000");
			GameStandIn.Set("UIManager.GetColorPickerSwatches.2", "0xFF00FF00");
		}

		private static void RemoveSwatch()
		{
			foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith("UIManager.GetColorPickerSwatches")).ToList())
			{
				GameStandIn.Answers.Remove(key);
			}
		}

		// A unicorn's beard colours open in the multi-colour picker, one channel each; the second swatch
		// picked for the second channel is the second colour the model is given, and OK commits it.
		[Fact]
		public void UnicornBeardPickerGivesTheSwatchPickedToItsChannel()
		{
			GameStandIn.Set("CASModel.Species", "Horse");
			GameStandIn.Set("CASModel.IsUnicorn", "true");
			GameStandIn.Set("CASModel.GetWornParts(HairDefault)", "1");
			GameStandIn.Set("CASModel.GetWornParts(HairDefault).1.Key.InstanceId", "0x61");
			GameStandIn.Set("CASModel.GetWornParts(HairDefault).1.BodyType", "HairDefault");
			SetSwatch();
			try
			{
				Host.Execute("state CASFullMode");
				Host.Execute("click 0x777004");
				Host.Execute("click 0x05DB9C0F");
				Host.Execute("click 0x5DBB950");
				Assert.Contains("Button 0x27 \"Channel 4\"", Host.Frames(1));
				Host.Execute("mouse 0x25 down");
				Host.Execute("mouse 0x25 up");
				int start = CallCount();
				Host.Execute("pick 0x72C62D21 1");
				string colours = "[FF000000, FF00FF00, FF000000, FF000000]";
				Assert.Contains("CASModel.RequestSetAllHairColor(HairDefault, " + colours + ", False, 00000000, False)", CallsSince(start));
				Host.Execute("click 0x31");
				Assert.Contains("CASModel.RequestSetAllHairColor(HairDefault, " + colours + ", False, 00000000, True)", CallsSince(start));
			}
			finally
			{
				RemoveSwatch();
			}
		}

		// The coat sheet's colour picker shifts the coat to the hue of the swatch picked, the second one
		// (green) here, and OK commits the shift.
		[Fact]
		public void CoatColourPickerShiftsToTheSwatchPicked()
		{
			string entry = "CASModel.GetDesignPresetEntry";
			GameStandIn.Set("CASModel.Species", "Dog");
			GameStandIn.Set("CASModel.GetWornParts(WholeBody)", "1");
			GameStandIn.Set("CASModel.GetWornParts(WholeBody).1.Key.InstanceId", "0x51");
			GameStandIn.Set(entry + ".key", "Coat");
			GameStandIn.Set(entry + ".value", "1");
			GameStandIn.Set(entry + ".value.1.Key", "Coat");
			GameStandIn.Set(entry + ".value.1.Variables", "2");
			GameStandIn.Set(entry + ".value.1.Variables.1.Name", "Color1 Enabled");
			GameStandIn.Set(entry + ".value.1.Variables.1.Value", "true");
			GameStandIn.Set(entry + ".value.1.Variables.2.Name", "Color1");
			GameStandIn.Set(entry + ".value.1.Variables.2.Value", "0.2,0.4,0.6,1");
			SetSwatch();
			try
			{
				Host.Execute("state CASFullMode");
				Host.Execute("click 0x777004");
				Host.Execute("click 0x05DBB950");
				Assert.Contains("Text 0x25 \"Ui/Caption/CAS/CAP/CCM:CoatShift\"", Host.Frames(1));
				int start = CallCount();
				Host.Execute("pick 0x72C62D21 1");
				Host.Execute("click 0x31");
				string part = "{Key=" + new ResourceKey(0x51, 0, 0);
				Assert.Contains(CallsSince(start), c => c.StartsWith("CASModel.RequestPeltHueShift((0.33333334, 1, 1), " + part) && c.EndsWith(", True)"));
			}
			finally
			{
				RemoveSwatch();
			}
		}

		// The mermaid mode comes up on the mermaid sheet and opens the tail; with no tail worn, the scales
		// editor closes again at once.
		[Fact]
		public void MermaidComesUpOnTheTail()
		{
			GameStandIn.Set("CASModel.CASMode", "Mermaid");
			string screen = Host.Execute("state CASFullMode");
			Assert.Contains("CASMermaidSheet", screen);
			Assert.Contains("Button 0xF503450 \"Tail\" [selected]", screen);
			Assert.DoesNotContain("CASScales", screen);
		}

		// With a tail worn, the mermaid's scales editor shows one colour channel per enabled pattern of the
		// tail's preset; a colour typed on the wheel is committed to the tail.
		[Fact]
		public void MermaidScalesCommitTheColourTyped()
		{
			string entry = "SimBuilder.GetPresetEntryFromPresetString";
			GameStandIn.Set("CASModel.CASMode", "Mermaid");
			GameStandIn.Set("CASModel.GetWornParts(Tail)", "1");
			GameStandIn.Set("CASModel.GetWornParts(Tail).1.Key.InstanceId", "0x41");
			GameStandIn.Set("CASModel.GetWornParts(Tail).1.BodyType", "Tail");
			GameStandIn.Set(entry + ".key", "Scales");
			GameStandIn.Set(entry + ".value", "2");
			GameStandIn.Set(entry + ".value.1.Key", "Scales");
			GameStandIn.Set(entry + ".value.1.Variables", "1");
			GameStandIn.Set(entry + ".value.1.Variables.1.Name", "Pattern A Enabled");
			GameStandIn.Set(entry + ".value.1.Variables.1.Value", "true");
			GameStandIn.Set(entry + ".value.2.Key", "Pattern A");
			GameStandIn.Set(entry + ".value.2.Variables", "1");
			GameStandIn.Set(entry + ".value.2.Variables.1.Name", "Color 1");
			GameStandIn.Set(entry + ".value.2.Variables.1.Value", "0.2,0.4,0.6,1");
			try
			{
				string screen = Host.Execute("state CASFullMode");
				Assert.Contains("CASScales", screen);
				Assert.Contains("Button 0xF506824 [selected]", screen);
				Host.Execute("click 0xF506823");
				Host.Execute("type 0x72C62D11 255");
				int start = CallCount();
				Host.Execute("enter 0x72C62D11");
				Assert.Contains(CallsSince(start), c => c.StartsWith("CASModel.RequestCommitPresetToPart({Key=" + new ResourceKey(0x41, 0, 0) + ", BodyType=Tail") && c.EndsWith(", True)"));
			}
			finally
			{
				foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith(entry)).ToList())
				{
					GameStandIn.Answers.Remove(key);
				}
			}
		}

		// A tail whose first pattern is off has no colour channel: the scales editor comes up without an error,
		// with none shown, and a colour typed on the wheel goes nowhere.
		[Fact]
		public void MermaidScalesWithoutChannelsTakeNoColour()
		{
			string entry = "SimBuilder.GetPresetEntryFromPresetString";
			GameStandIn.Set("CASModel.CASMode", "Mermaid");
			GameStandIn.Set("CASModel.GetWornParts(Tail)", "1");
			GameStandIn.Set("CASModel.GetWornParts(Tail).1.BodyType", "Tail");
			GameStandIn.Set(entry + ".key", "Scales");
			GameStandIn.Set(entry + ".value", "1");
			GameStandIn.Set(entry + ".value.1.Key", "Scales");
			GameStandIn.Set(entry + ".value.1.Variables", "1");
			GameStandIn.Set(entry + ".value.1.Variables.1.Name", "Pattern A Enabled");
			GameStandIn.Set(entry + ".value.1.Variables.1.Value", "false");
			try
			{
				string screen = Host.Execute("state CASFullMode");
				Assert.Contains("CASScales", screen);
				Assert.DoesNotContain("Error: Index", screen);
				Assert.DoesNotContain("Button 0xF506824", screen);
				Host.Execute("click 0xF506823");
				Host.Execute("type 0x72C62D11 255");
				int start = CallCount();
				Host.Execute("enter 0x72C62D11");
				Assert.DoesNotContain(CallsSince(start), c => c.StartsWith("CASModel.RequestCommitPresetToPart("));
			}
			finally
			{
				foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith(entry)).ToList())
				{
					GameStandIn.Answers.Remove(key);
				}
			}
		}
	}
}
