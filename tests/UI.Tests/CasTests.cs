using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime;
using System.Threading;
using Sims3.Game;
using Sims3.SimIFace;
using Xunit;

namespace Sims3.UI.Tests
{
	// Create-a-Sim and its design tool, each brought up from the start's CASFullMode state.
	[Collection("UI")]
	public class CasTests : IDisposable
	{
		private readonly Dictionary<string, object> mAnswers;
		private readonly bool mNoCollection;

		public CasTests()
		{
			Host.Boot();
			// The UI's finalizers reach the native stand-in from the collector's thread; none may run mid-frame.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			mNoCollection = GC.TryStartNoGCRegion(200000000);
			mAnswers = new Dictionary<string, object>(GameStandIn.Answers);
			GameStandIn.Set("CASModel.Species", "Human");
			GameStandIn.Set("CASModel.Gender", "Male");
			GameStandIn.Set("CASModel.SecondaryNormalMapWeights", "2");
			GameStandIn.Set("CASModel.MaxTraits", "5");
		}

		// Leaves CAS, drops the design tool that CAS keeps loaded, closes the exit screen a saved
		// household brings up, and puts the answers back.
		public void Dispose()
		{
			Host.Enter(Responder.GameSubState.None, 0);
			Host.Execute("call Sims3.UI.CAS.CASCompositorController.Unload");
			Host.Execute("call Sims3.UI.CAS.CASExitLoadScreen.Close");
			WaitFor(() => !Sims3.UI.CAS.CASExitLoadScreen.Loading());
			foreach (string key in GameStandIn.Answers.Keys.ToList())
			{
				GameStandIn.Answers.Remove(key);
			}
			foreach (KeyValuePair<string, object> answer in mAnswers)
			{
				GameStandIn.Answers[answer.Key] = answer.Value;
			}
			if (mNoCollection && GCSettings.LatencyMode == GCLatencyMode.NoGCRegion)
			{
				GC.EndNoGCRegion();
			}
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

		private static string WaitFor(Func<bool> done)
		{
			string screen = Host.Frames(1);
			Stopwatch waited = Stopwatch.StartNew();
			while (!done() && waited.ElapsedMilliseconds < 6000)
			{
				Thread.Sleep(50);
				screen = Host.Frames(1);
			}
			return screen;
		}

		// A household of the given sims, each named as given ("" for none) and with two traits.
		private static void SetHousehold(params string[] firstNames)
		{
			GameStandIn.Set("CASModel.GetSimsInHousehold", firstNames.Length.ToString());
			GameStandIn.Set("CASModel.NumSimsInHousehold", firstNames.Length.ToString());
			GameStandIn.Set("CASModel.NumInHousehold", firstNames.Length.ToString());
			for (int i = 1; i <= firstNames.Length; i++)
			{
				string sim = "CASModel.GetSimsInHousehold." + i;
				GameStandIn.Set(sim + ".FirstName", firstNames[i - 1]);
				GameStandIn.Set(sim + ".LastName", "Lee");
				GameStandIn.Set(sim + ".Species", "Human");
				GameStandIn.Set(sim + ".CountVisibleTraits", "2");
				GameStandIn.Set(sim + ".GetOutfit.Key", "0");
				GameStandIn.Set(sim + ".CASGenealogy.ISpouse", "null");
			}
			GameStandIn.Set("CASModel.OutfitCategory", "Everyday");
		}

		// The model's visible parts of a body type: one part for each name, with ids 0x31, 0x32, ..., whose base
		// design the engine answers as <preset part="NAME"/>.
		private static void SetParts(string bodyType, params string[] names)
		{
			GameStandIn.Set("CASModel.GetVisibleCASParts", names.Length.ToString());
			for (int i = 1; i <= names.Length; i++)
			{
				string part = "CASModel.GetVisibleCASParts." + i;
				GameStandIn.Set(part + ".Type", "Sims3.SimIFace.CAS.CASPart");
				GameStandIn.Set(part + ".Key.InstanceId", "0x3" + i);
				GameStandIn.Set(part + ".BodyType", bodyType);
				GameStandIn.Set("Simulator.LoadXMLString.0x3" + i, "<preset part=\"" + names[i - 1] + "\"/>");
			}
		}

		private static string EnterCas()
		{
			Host.Enter(Responder.GameSubState.CASFullMode, 0);
			return Host.Frames(Host.kFramesPerCommand);
		}

		// The basics sheet sets gender, names and age on the model.
		[Fact]
		public void BasicsSheetSetsGenderNamesAndAge()
		{
			SetHousehold("Ann");
			Assert.Contains("CASCharacterSheet", EnterCas());
			string screen = Host.Execute("click 0x777000");
			Assert.Contains("CASBasics", screen);
			Host.Execute("click 0x5DB9704");
			Host.Execute("type 0x5DB9701 Ann");
			Host.Execute("type 0x5DB9702 Lee");
			Host.Execute("click 0x5DB9709");
			string[] calls = Calls();
			Assert.Contains("CASModel.Gender = Female", calls);
			Assert.Contains("CASModel.FirstName = \"Ann\"", calls);
			Assert.Contains("CASModel.LastName = \"Lee\"", calls);
			Assert.Contains("CASModel.Age = Adult", calls);
		}

		// Accepting from the puck leads to the family screen, whose Accept saves the household;
		// with two sims whose relationships were never visited it asks first.
		[Fact]
		public void AcceptSavesTheHousehold()
		{
			SetHousehold("Ann", "Bob");
			GameStandIn.Set("CASModel.IsValidHouseholdName", "true");
			EnterCas();
			string screen = Host.Execute("click 0x05DBA007");
			Assert.Contains("CAF 0x0", screen);
			Assert.DoesNotContain("Button 0x20 \"Accept\"", screen);
			int saves = Count("CASModel.RequestSaveHousehold(");
			screen = Host.Execute("click 0x100");
			Assert.Contains("\"Ui/Caption/CAF/Misc:ConfirmNoRelationships\"", screen);
			Assert.Equal(saves, Count("CASModel.RequestSaveHousehold("));
			Host.Execute("click 2");
			Assert.Equal(saves + 1, Count("CASModel.RequestSaveHousehold("));
		}

		// The household name typed on the family screen is the one the household is saved under.
		[Fact]
		public void AcceptSavesTheHouseholdUnderTheNameTyped()
		{
			SetHousehold("Ann");
			GameStandIn.Set("CASModel.IsValidHouseholdName", "true");
			EnterCas();
			Host.Execute("click 0x05DBA007");
			Host.Execute("type 0x110 Smith");
			Host.Execute("click 0x100");
			List<string> calls = Calls().ToList();
			int named = calls.LastIndexOf("CASModel.HouseholdName = \"Smith\"");
			Assert.InRange(named, 0, calls.LastIndexOf("CASModel.RequestSaveHousehold()") - 1);
		}

		// The family screen's Accept saves nothing while the model refuses the household's name.
		[Fact]
		public void AcceptWithAnInvalidHouseholdNameSavesNothing()
		{
			SetHousehold("Ann");
			GameStandIn.Set("CASModel.IsValidHouseholdName", "false");
			EnterCas();
			Assert.Contains("CAF 0x0", Host.Execute("click 0x05DBA007"));
			int saves = Count("CASModel.RequestSaveHousehold(");
			Host.Execute("click 0x100");
			Assert.Contains("CASModel.IsValidHouseholdName() => false", Calls());
			Assert.Equal(saves, Count("CASModel.RequestSaveHousehold("));
		}

		// A member without a name stops the accept: the required-items dialog comes up instead of
		// the family screen, with its Accept disabled, and Cancel leaves the household unsaved.
		[Fact]
		public void AcceptWithAMissingNameShowsTheRequiredItems()
		{
			SetHousehold("Ann", "");
			EnterCas();
			string screen = Host.Execute("click 0x05DBA007");
			Assert.DoesNotContain("CAF 0x0", screen);
			Assert.Contains("Button 0x20 \"Accept\" [disabled]", screen);
			Assert.Contains("CASModel.RequestSetPreviewSim(1)", Calls());
			screen = Host.Execute("click 0x21");
			Assert.DoesNotContain("Button 0x20", screen);
			Assert.DoesNotContain("CAF 0x0", screen);
		}
	
		// The hair sheet lists the model's two hair parts with the base designs the engine answers;
		// picking the worn one commits the design to it, picking the other adds that part.
		[Fact]
		public void HairSheetCommitsOrAddsThePickedHair()
		{
			SetHousehold("Ann");
			SetParts("Hair", "HairShort", "HairLong");
			GameStandIn.Set("CASModel.GetWornParts", "1");
			GameStandIn.Set("CASModel.GetWornParts.1.Key.InstanceId", "0x32");
			GameStandIn.Set("CASModel.GetWornParts.1.BodyType", "Hair");
			EnterCas();
			Host.Execute("click 0x777001");
			string screen = Host.Execute("click 0x5DB9C03");
			Assert.Contains("CASHair 0x0", screen);
			Host.Execute("pick 0x5DBCF21 1");
			Assert.Contains(Calls(), c => c.StartsWith("CASModel.RequestCommitPresetToPart(") && c.Contains("part=\"HairLong\""));
			Host.Execute("pick 0x5DBCF21 0");
			Assert.Contains(Calls(), c => c.StartsWith("CASModel.RequestAddCASPart(") && c.Contains("part=\"HairShort\""));
		}

		// Personality: two traits picked go to the model; with the cap of two reached, Add
		// refuses a third.
		[Fact]
		public void TraitsPickerSetsTwoTraitsAndRefusesAThird()
		{
			SetHousehold("Ann");
			GameStandIn.Set("CASModel.MaxTraits", "2");
			GameStandIn.Set("CASModel.GetDictionaryTraits", "3");
			for (int i = 1; i <= 3; i++)
			{
				GameStandIn.Set("CASModel.GetDictionaryTraits." + i + ".TraitGuid", "1" + i);
				GameStandIn.Set("CASModel.GetDictionaryTraits." + i + ".CasGroup", "Social");
				GameStandIn.Set("CASModel.GetDictionaryTraits." + i + ".TraitValidForAgeSpecies", "true");
			}
			EnterCas();
			Host.Execute("click 0x777003");
			Assert.Contains("Button 0x6 \"Add\" [disabled]", Host.Execute("click 0x5E53401"));
			Assert.Contains("Button 0x6 \"Add\"\n", Host.Execute("pick 7 0"));
			Host.Execute("click 6");
			Host.Execute("pick 7 1");
			Host.Execute("click 6");
			Assert.Contains("Button 0x6 \"Add\" [disabled]", Host.Execute("pick 7 2"));
			Host.Execute("click 13");
			Assert.Contains("CASModel.RequestSetTraits([11, 12], False)", Calls());
		}
	
		// The family screen's relationship editor lays out both members of the household.
		[Fact]
		public void FamilyScreenShowsBothMembers()
		{
			SetHousehold("Ann", "Bob");
			EnterCas();
			Host.Execute("click 0x05DBA007");
			string screen = Host.Execute("click 0x102");
			Assert.Matches("CASFamilyScreen 0x0\\n(.*\\n)*? *Window 0x5DA4904\\n *CAFThumb 0x0\\n *CAFThumb 0x0\\n", screen);
		}

		// The puck opens the load-sim sheet, which closes back to the summary, and the genetics sheet, which
		// offers the household's adults as parents, the father and the mother preselected.
		[Fact]
		public void PuckOpensLoadSimAndGenetics()
		{
			SetHousehold("Ann", "Bob");
			GameStandIn.Set("CASModel.GetSimsInHousehold.1.YoungAdultOrAbove", "true");
			GameStandIn.Set("CASModel.GetSimsInHousehold.2.YoungAdultOrAbove", "true");
			GameStandIn.Set("CASModel.GetSimsInHousehold.2.Gender", "Male");
			EnterCas();
			string screen = Host.Execute("click 0x05DBA006");
			Assert.Contains("CASLoadSim 0x0", screen);
			Assert.Contains("Text 0x5DA9820 \"Ui/Caption/CAS/LoadSim:HeaderSim\"", screen);
			Assert.DoesNotContain("CASLoadSim 0x0", Host.Execute("click 0x5DA97FF"));
			screen = Host.Execute("click 0x05DBA005");
			Assert.Contains("CASGenetics 0x0", screen);
			Assert.Matches("Window 0x3100\\n *Button 0x2100 \\[selected\\]\\n(.*\\n)*? *Window 0x3102\\n *Button 0x2200 \\[selected\\]\\n", screen);
		}

		// A father picked on the genetics sheet is the father of each child made afterwards, of either gender.
		[Fact]
		public void GeneticsMakesTheChildOfTheFatherPicked()
		{
			SetHousehold("Ann", "Bob", "Cy");
			for (int i = 1; i <= 3; i++)
			{
				GameStandIn.Set("CASModel.GetSimsInHousehold." + i + ".YoungAdultOrAbove", "true");
				GameStandIn.Set("CASModel.GetSimsInHousehold." + i + ".Gender", i == 1 ? "Female" : "Male");
			}
			EnterCas();
			Host.Execute("click 0x05DBA005");
			Host.Execute("click 0x2101");
			Host.Execute("click 0x5DB9703");
			Host.Execute("click 0x5DB9704");
			Assert.Contains("CASModel.MakeDescendant(CASModel.GetSimsInHousehold.3, CASModel.GetSimsInHousehold.1, Toddler, Female, 0.5, {}, False, False, False)", Calls());
		}

		// Picking a listed sim whose description is not valid loads nothing, and Close still closes the sheet.
		[Fact]
		public void LoadSimClosesAfterPickingAnInvalidSim()
		{
			SetHousehold("Ann");
			GameStandIn.Set("CASModel.SimDescriptions", "1");
			GameStandIn.Set("CASModel.SimDescriptions.1.Type", typeof(ResourceKey).FullName);
			GameStandIn.Set("CASModel.SimDescriptions.1.InstanceId", "0x21");
			GameStandIn.Set("CASModel.GetSimOutfitFromSimDescriptionKey.key.InstanceId", "0x21");
			GameStandIn.Set("CASModel.GetSimDescription(" + new ResourceKey(0x21, 0, 0) + ", kInvalid)", "Bob");
			GameStandIn.Set("Bob.IsHuman", "true");
			GameStandIn.Set("Bob.Age", "Adult");
			GameStandIn.Set("Bob.Gender", "Male");
			GameStandIn.Set("Bob.Bodyshape", "Average");
			GameStandIn.Set("Bob.IsValid", "false");
			EnterCas();
			Assert.Contains("CustomContentIcon 0x23", Host.Execute("click 0x05DBA006"));
			Host.Execute("pick 0x5DA9805 0");
			Assert.DoesNotContain("CASLoadSim 0x0", Host.Execute("click 0x5DA97FF"));
		}
	
		// CAS on a human in everyday wear, the model's two tops listed, the first worn.
		private static void EnterWithTops()
		{
			SetHousehold("Ann");
			SetParts("UpperBody", "TopShirt", "TopBlouse");
			GameStandIn.Set("CASModel.CurrentSimDescription.IsHuman", "true");
			GameStandIn.Set("CASModel.GetWornParts", "1");
			GameStandIn.Set("CASModel.GetWornParts.1.Key.InstanceId", "0x31");
			GameStandIn.Set("CASModel.GetWornParts.1.BodyType", "UpperBody");
			EnterCas();
		}

		// The clothing sheet, on the tops.
		private static string OpenTops()
		{
			EnterWithTops();
			return Host.Execute("click 0x777005");
		}

		// The tops category lists one row for each of the model's two tops.
		[Fact]
		public void ClothingCategoryListsARowForEachPart()
		{
			string screen = OpenTops();
			Assert.Equal(2, screen.Split("CASClothingRow 0x0").Length - 1);
			Assert.Contains("Button 0x5DBCF11 \"Tops\" [selected]", screen);
		}

		// The design tool on the worn top, whose design has one fabric pattern ("Plain"), with the
		// engine's two fabric patterns in the bin.
		private static string OpenDesignTool()
		{
			string entry = "CASModel.GetDesignPresetEntry.";
			GameStandIn.Set(entry + "key", "Top");
			GameStandIn.Set(entry + "value", "2");
			GameStandIn.Set(entry + "value.1.Key", "Top");
			GameStandIn.Set(entry + "value.1.Variables", "1");
			GameStandIn.Set(entry + "value.1.Variables.1.Name", "Pattern A");
			GameStandIn.Set(entry + "value.1.Variables.1.Type", "pattern");
			GameStandIn.Set(entry + "value.2.Key", "Pattern A");
			GameStandIn.Set(entry + "value.2.Name", "Plain");
			GameStandIn.Set(entry + "value.2.Category", "Fabric");
			GameStandIn.Set("Pattern.Patterns", "2");
			string[] names = { "Dots", "Stripes" };
			for (int i = 1; i <= 2; i++)
			{
				GameStandIn.Set("Pattern.Patterns." + i + ".Name", names[i - 1]);
				GameStandIn.Set("Pattern.Patterns." + i + ".Category", "Fabric");
				GameStandIn.Set("Pattern.Patterns." + i + ".Key.InstanceId", "1" + i);
			}
			OpenTops();
			Host.Execute("click 0x5DBCF1A");
			return WaitFor(() => Sims3.UI.CAS.CASCompositorController.Instance.Enabled);
		}

		// The design button brings up the design tool on the worn top, with the material categories
		// of src/Data and the two patterns of the worn fabric's category beside the unsaved current one;
		// picking the second commits it to the part, and closing finalizes it.
		[Fact]
		public void DesignToolCommitsThePickedPatternAndFinalizesOnClose()
		{
			string screen = OpenDesignTool();
			Assert.Contains("CASCompositorController 0x0\n", screen);
			Assert.Matches("ItemGrid 0x12001\n *Grid 0x6000002\n( *Window 0x0\n *CustomContentIcon 0x22\n){3} *Scrollbar", screen);
			Assert.Matches("Window 0x15000\n(.*\n)*? *ItemGrid 0x15005\n *Grid 0x6000002\n *Window 0x0", screen);
			string[] calls = Calls();
			Assert.Contains("LocalizationModel.LocalizeString(\"Ui/Caption/CreateAStyle:Fabric\", [])", calls);
			Assert.Contains("LocalizationModel.LocalizeString(\"Ui/Caption/CreateAStyle:Leather\", [])", calls);
			int commits = Count("CASModel.RequestCommitPresetToPart(");
			Host.Execute("pick 0x12001 1");
			Assert.Equal(commits + 1, Count("CASModel.RequestCommitPresetToPart("));
			Assert.EndsWith("[\"Pattern A\", Stripes]]], False)", Calls().Last(c => c.StartsWith("CASModel.RequestCommitPresetToPart(")));
			int finals = Count("CASModel.RequestFinalizeCommitPresetToPart(");
			screen = Host.Execute("click 0x1200A");
			Assert.Equal(finals + 1, Count("CASModel.RequestFinalizeCommitPresetToPart("));
			Assert.DoesNotContain("CASCompositorController 0x0", screen);
			Assert.Contains("CASClothingCategory 0x0", screen);
		}

		// Cancelling a changed design asks first, then undoes the change on the model.
		[Fact]
		public void DesignToolCancelAsksAndUndoes()
		{
			OpenDesignTool();
			Host.Execute("pick 0x12001 1");
			int undos = Count("CASModel.RequestUndo(");
			Assert.Contains("\"Ui/Caption/CreateAStyle:ConfirmCancelPrompt\"", Host.Execute("click 0x12015"));
			Assert.Equal(undos, Count("CASModel.RequestUndo("));
			string screen = Host.Execute("click 2");
			Assert.Equal(undos + 1, Count("CASModel.RequestUndo("));
			Assert.DoesNotContain("CASCompositorController 0x0", screen);
		}
	
		// The puck's add button asks the model for a new member with a blank name and no traits,
		// and refuses while the household is full.
		[Fact]
		public void AddSimAddsAMemberUpToTheHouseholdCap()
		{
			SetHousehold("Ann");
			EnterCas();
			int adds = Count("CASModel.RequestAddSimToHousehold(");
			Host.Execute("click 0x05DBA004");
			Assert.Equal(adds + 1, Count("CASModel.RequestAddSimToHousehold("));
			Assert.Equal("CASModel.RequestAddSimToHousehold(True)", Calls().Last(c => c.StartsWith("CASModel.RequestAddSimToHousehold(")));
			GameStandIn.Raise("CASModel.OnSimAddedToHousehold", 1);
			GameStandIn.Set("CASModel.NumSimsInHousehold", Sims3.UI.CAS.CASPuck.kMaxSimsPerHousehold.ToString());
			Host.Execute("click 0x05DBA004");
			Assert.Equal(adds + 1, Count("CASModel.RequestAddSimToHousehold("));
		}

		// When the game closes CAS down, the UI quits the model.
		[Fact]
		public void ClosingDownQuitsTheModel()
		{
			SetHousehold("Ann");
			EnterCas();
			int quits = Count("CASModel.Quit(");
			Assert.True(GameStandIn.Raise("CASModel.ClosingDown"));
			Assert.True(Count("CASModel.Quit(") > quits);
		}
	
		// Every face sub-editor and the facial hair sheets open from their buttons.
		[Theory]
		[InlineData("0x777002", "0x5DB9C02", "CASHeadEars")]
		[InlineData("0x777002", "0x5DB9C04", "CASEyes")]
		[InlineData("0x777002", "0x5DB9C05", "CASMouth")]
		[InlineData("0x777002", "0x5DB9C06", "CASNose")]
		[InlineData("0x777002", "0x5DB9C09", "CASMoles")]
		[InlineData("0x777001", "0x5DB9C09", "CASEyebrows")]
		[InlineData("0x777001", "0x5DB9C0A", "CASBeard")]
		public void FaceAndLooksSubEditorsOpen(string sheetButton, string editorButton, string editor)
		{
			EnterWithTops();
			Host.Execute("click " + sheetButton);
			Assert.Contains(editor + " 0x0", Host.Execute("click " + editorButton));
		}

		// The body hair and eyebrow sheets list each preset of the worn part (body hair after its 'none' item);
		// the second preset picked is committed to the worn part.
		[Theory]
		[InlineData("0x5DB9C0C", "BodyHairUpperChest", 2)]
		[InlineData("0x5DB9C09", "Eyebrows", 1)]
		public void HairPartSheetCommitsAnotherPresetOfTheWornPart(string editorButton, string bodyType, int cell)
		{
			SetHousehold("Ann");
			SetParts(bodyType, "Light");
			GameStandIn.Set("CASModel.Age", "Adult");
			GameStandIn.Set("CASModel.GetWornParts", "1");
			GameStandIn.Set("CASModel.GetWornParts.1.Key.InstanceId", "0x31");
			GameStandIn.Set("CASModel.GetWornParts.1.BodyType", bodyType);
			GameStandIn.Set("CASModel.GetDesignPreset", "<preset>Light</preset>");
			GameStandIn.Set("CASUtils.PartDataGetPreset", "2");
			GameStandIn.Set("CASUtils.PartDataGetPreset.1", "<preset>Light</preset>");
			GameStandIn.Set("CASUtils.PartDataGetPreset.2", "<preset>Dark</preset>");
			EnterCas();
			Host.Execute("click 0x777001");
			Host.Execute("click " + editorButton);
			Host.Execute("pick 0x5DBB941 " + cell);
			Assert.Contains(Calls(), c => c.StartsWith("CASModel.RequestCommitPresetToPart({Key=" + new ResourceKey(0x31, 0, 0)) && c.EndsWith(", \"<preset>Dark</preset>\")"));
		}

		// The hair sheet's advanced button opens the colour dialog on the hair's four colours; OK closes it.
		[Fact]
		public void HairColourDialogOpensOnTheFourColours()
		{
			SetHousehold("Ann");
			SetParts("Hair", "HairShort", "HairLong");
			EnterCas();
			Host.Execute("click 0x777001");
			Host.Execute("click 0x5DB9C03");
			string screen = Host.Execute("click 0x5DBB950");
			Assert.Contains("Text 0x8 \"Ui/Caption/CAS/Hair:HairColor\"", screen);
			Assert.Contains("CASModel.GetHairColor(Hair, 3)", Calls());
			Assert.DoesNotContain("Ui/Caption/CAS/Hair:HairColor", Host.Execute("click 49"));
		}

		// A colour picker opens one at a time: a second call while it is up answers false, and the first
		// still answers its OK.
		[Theory]
		[InlineData("CAP.CAPSmallSingleColorPickerDialog", "Col T false swatch")]
		[InlineData("CASSingleColorPickerDialog", "Col T false swatch")]
		[InlineData("CAPSmallMultiColorPickerDialog", "Cols 2 false swatch")]
		[InlineData("CASMultiColorPickerDialog", "Cols 2 false swatch")]
		[InlineData("CASHairAdvancedDialog", "Hair Cols T")]
		public void ColourPickerOpensOneAtATime(string dialog, string arguments)
		{
			Host.Execute("set Col.ARGB 0xFF102030");
			Host.Execute("set Cols 4");
			string call = "call Sims3.UI.CAS." + dialog + ".Show " + arguments;
			Host.Execute(call);
			Assert.Contains(".Show => False", Host.Execute(call));
			Assert.Contains("Sims3.UI.CAS." + dialog + ".Show => True", Host.Execute("click 0x31"));
		}
	
		// The make-up sheet opens on a sim wearing none.
		[Fact]
		public void MakeupSheetOpens()
		{
			SetHousehold("Ann");
			EnterCas();
			Host.Execute("click 0x777002");
			Assert.Contains("CASMakeup 0x0", Host.Execute("click 0x5DB9C0A"));
		}
	}
}
