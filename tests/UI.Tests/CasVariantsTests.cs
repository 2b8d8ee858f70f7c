using System;
using System.Linq;
using Sims3.Game;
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
			Host.Frames(10);
			foreach (string key in GameStandIn.Answers.Keys.Where(k => k.StartsWith("CASModel.")).ToList())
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

		// J13: the dresser shows the outfits of the category picked; add and remove reach the model.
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

		// The last outfit of a category can't be removed: its delete button is disabled.
		[Fact]
		public void DresserKeepsTheLastOutfit()
		{
			GameStandIn.Set("CASModel.GetOutfits", "1");
			Host.Execute("state CASDresserMode");
			Host.Execute("click 0x777000");
			int start = CallCount();
			string screen = Host.Execute("click 0x5DBC512");
			Assert.Contains("Nothing took", screen);
			Assert.Contains("Button 0x5DBC512 \"Delete\" [disabled]", screen);
			Assert.DoesNotContain(CallsSince(start), c => c.StartsWith("CASModel.RequestRemoveOutfit"));
		}

		// J12: Create-a-Bot comes up on the bot sheet; its random button asks the model for a random robot,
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

		// J13: each in-world variant comes up on its own sheet, the tattoo one with the facial details and tattoo panel.
		[Theory]
		[InlineData("CASMirrorMode", "CASMirrorSheet")]
		[InlineData("CASStylistMode", "CASStylistSheet")]
		[InlineData("CASTattooMode", "CASTattoo 0x0")]
		[InlineData("CASSurgeryFaceMode", "CASPlasticSurgeryFaceSheet")]
		[InlineData("CASSurgeryBodyMode", "CASPlasticSurgeryBodySheet")]
		public void InWorldVariantComesUpOnItsSheet(string state, string sheet)
		{
			string screen = Host.Execute("state " + state);
			Assert.Contains(sheet, screen);
		}

		// J13: plastic surgery of the body: moving the thin/heavy slider left of centre asks the model for a thinner body.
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
	}
}
