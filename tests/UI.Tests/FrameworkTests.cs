using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Sims3.Game;
using Sims3.SimIFace;
using Xunit;

namespace Sims3.UI.Tests
{
	// The shared prompts, pickers, tables, notifications and tutorials, tried through their own entry points.
	[Collection("UI")]
	public class FrameworkTests : IDisposable
	{
		private readonly HashSet<string> mAnswers;

		public FrameworkTests()
		{
			Host.Boot();
			mAnswers = new HashSet<string>(GameStandIn.Answers.Keys);
		}

		// The answers a test set are removed after it.
		public void Dispose()
		{
			foreach (string key in GameStandIn.Answers.Keys.Where(k => !mAnswers.Contains(k)).ToList())
			{
				GameStandIn.Answers.Remove(key);
			}
		}

		private static string[] Calls()
		{
			lock (GameStandIn.Calls)
			{
				return GameStandIn.Calls.ToArray();
			}
		}

		// Runs the commands in turn; the screen after the last of them.
		private static string Run(params string[] commands)
		{
			string screen = "";
			foreach (string command in commands)
			{
				screen = Host.Execute(command);
			}
			return screen;
		}

		// The text prompt answers the text typed, its OK disabled while the text is empty.
		[Theory]
		[InlineData("Ann")]
		[InlineData("Bob")]
		public void StringInputAnswersTheTextTyped(string name)
		{
			string screen = Run("call Sims3.UI.StringInputDialog.Show \"Name\" \"Your name?\" \"\"");
			Assert.Contains("Text 0x1 \"Your name?\"", screen);
			Assert.Contains("Button 0x3 \"OK\" [disabled]", screen);
			screen = Run("type 2 " + name);
			Assert.Contains("Button 0x3 \"OK\"\n", screen);
			screen = Run("type 2 \"\"");
			Assert.Contains("Button 0x3 \"OK\" [disabled]", screen);
			screen = Run("type 2 " + name, "click 3");
			Assert.Contains("Sims3.UI.StringInputDialog.Show => " + name + "\n", screen);
		}

		// A number prompt refuses letters: the text stays as it was.
		[Fact]
		public void NumberInputRefusesLetters()
		{
			string screen = Run("call Sims3.UI.StringInputDialog.Show \"Age\" \"How old?\" \"\" true", "type 2 abc");
			Assert.Contains("TextEdit 0x2\n", screen);
			screen = Run("type 2 42", "click 3");
			Assert.Contains("Sims3.UI.StringInputDialog.Show => 42\n", screen);
		}

		// Cancel answers empty text.
		[Fact]
		public void StringInputCancelAnswersEmptyText()
		{
			string screen = Run("call Sims3.UI.StringInputDialog.Show \"Name\" \"Your name?\" \"Ann\"", "click 4");
			Assert.Contains("Sims3.UI.StringInputDialog.Show => \n", screen);
		}

		// The prompt of several lines answers the lines typed.
		[Fact]
		public void MultiLineInputAnswersTheLinesTyped()
		{
			string screen = Run("call Sims3.UI.StringInputDialog.Show \"Bio\" \"About you\" \"\" false true", "type 2 \"Likes cats\\nand dogs\"");
			Assert.Contains("Text 0x5 \"Bio\"", screen);
			screen = Run("click 3");
			Assert.Contains("Sims3.UI.StringInputDialog.Show => Likes cats\\nand dogs\n", screen);
		}

		// The two-text prompt answers both texts typed, its OK disabled while the first is empty.
		[Fact]
		public void TwoStringInputAnswersBothTextsTyped()
		{
			string screen = Run("call Sims3.UI.TwoStringInputDialog.Show Share Name About \"\" \"\" \"\" \"\" true", "type 5 \"By the sea\"");
			Assert.Contains("Text 0x6 \"About\"", screen);
			Assert.Contains("Button 0x3 \"OK\" [disabled]", screen);
			screen = Run("type 2 Villa", "click 3");
			Assert.Contains("Sims3.UI.TwoStringInputDialog.Show => [\"Villa\", \"By the sea\"]\n", screen);
		}

		// The two- and three-button prompts answer the button clicked; "don't show again" is kept beside the button.
		[Theory]
		[InlineData("TwoButtonDialog.Show \"Go?\" Yes No", "click 2", "True")]
		[InlineData("TwoButtonDialog.Show \"Go?\" Yes No", "click 3", "False")]
		[InlineData("ThreeButtonDialog.Show \"Pick\" A B C", "click 3", "SecondButton")]
		[InlineData("ThreeButtonDialog.Show \"Pick\" A B C", "click 4", "ThirdButton")]
		[InlineData("TwoButtonDialogNoShowAgain.Show \"Again?\" Yes No", "click 2", "1")]
		[InlineData("TwoButtonDialogNoShowAgain.Show \"Again?\" Yes No", "click 4|click 3", "2")]
		[InlineData("TwoButtonDialogNoShowAgain.Show \"Again?\" Yes No", "click 4|click 4|click 2", "1")]
		public void ButtonPromptsAnswerTheButtonClicked(string call, string clicks, string answer)
		{
			string screen = Run("call Sims3.UI." + call);
			Assert.Contains("Text 0x1 \"" + call.Split('"')[1] + "\"", screen);
			screen = Run(clicks.Split('|'));
			Assert.Contains("Sims3.UI." + call.Split(' ')[0] + " => " + answer + "\n", screen);
		}

		// The message dialogs show their text and return on OK.
		[Theory]
		[InlineData("SimpleMessageDialog.Show \"Title\" \"Hello there\"", "Text 0x1 \"Hello there\"", "click 2")]
		[InlineData("Dialogs.UniversityNotification.Show \"Term starts\"", "Text 0xEC60830 \"Term starts\"", "click 0xEC4B810")]
		public void MessagesShowTheirTextAndReturnOnOK(string call, string text, string ok)
		{
			string screen = Run("call Sims3.UI." + call);
			Assert.Contains(text, screen);
			screen = Run(ok);
			Assert.Contains("Sims3.UI." + call.Split(' ')[0] + " => done", screen);
			Assert.DoesNotContain(text, screen);
		}

		// The progress dialog shows at once when asked not to wait, keeps the game from quitting, and closes.
		[Fact]
		public void ProgressShowsUntilClosed()
		{
			string screen = Run("call Sims3.UI.ProgressDialog.Show \"Working\" false");
			Assert.Contains("Text 0x1 \"Working\"", screen);
			Assert.Equal("Responder.DisableQuit()", Calls().Last(c => c.Contains("Quit()")));
			screen = Run("call Sims3.UI.ProgressDialog.Close");
			Assert.DoesNotContain("Working", screen);
			Assert.Equal("Responder.EnableQuit()", Calls().Last(c => c.Contains("Quit()")));
		}

		// The popup menu lists its items and answers the index of the one picked, or -1 on cancel.
		[Theory]
		[InlineData("pick 0x3960c001 1", "1")]
		[InlineData("pick 0x3960c001 2", "2")]
		[InlineData("click 0x3960c004", "-1")]
		public void PopupMenuAnswersTheItemPicked(string pick, string answer)
		{
			string screen = Run("set Menu 3", "set Menu.1 Cut", "set Menu.2 Copy", "set Menu.3 Paste", "set Pos.x 100", "set Pos.y 200",
				"call Sims3.UI.PopupMenu.Show Menu Pos");
			Assert.Matches("Text 0x2 \"Cut\"\\n(.*\\n)*.*Text 0x2 \"Copy\"\\n(.*\\n)*.*Text 0x2 \"Paste\"", screen);
			screen = Run(pick);
			Assert.Contains("Sims3.UI.PopupMenu.Show => " + answer + "\n", screen);
		}

		// The random-name prompt asks the game's delegate for a name and answers the text typed.
		[Fact]
		public void RandomNamePromptAsksForANameAndAnswersTheText()
		{
			Run("call Sims3.UI.StringInputDialogRandom.Show \"Name\" \"Lot name?\" \"\" 20 None false Rand");
			int asked = Calls().Count(c => c == "Rand()");
			Run("click 9");
			Assert.Equal(asked + 1, Calls().Count(c => c == "Rand()"));
			string screen = Run("type 2 Elm", "click 3");
			Assert.Contains("Sims3.UI.StringInputDialogRandom.Show => Elm\n", screen);
		}

		// The three-text and new-sim-name prompts answer every text, the defaults and what was typed.
		[Fact]
		public void ManyTextPromptsAnswerEveryText()
		{
			string screen = Run("set Prompts 3", "set Prompts.1 First", "set Prompts.2 Middle", "set Prompts.3 Last",
				"set Defaults 3", "set Defaults.1 Ann", "set Defaults.2 \"\"", "set Defaults.3 Lee",
				"call Sims3.UI.ThreeStringInputDialog.Show \"Names\" Prompts Defaults false");
			Assert.Contains("Text 0x3 \"Middle\"", screen);
			screen = Run("type 4 Mae", "click 7");
			Assert.Contains("Sims3.UI.ThreeStringInputDialog.Show => [\"Ann\", \"Mae\", \"Lee\"]", screen);
			screen = Run("call Sims3.UI.NewSimNameDialog.Show Ann Lee OK Cancel");
			Assert.Contains("TextEdit 0x5 \"Lee\"", screen);
			screen = Run("type 2 Bo", "click 3");
			Assert.Contains("Sims3.UI.NewSimNameDialog.Show => [\"Bo\", \"Lee\"]", screen);
		}

		// A change of resolution asks to keep it: cancel brings the old one back, OK keeps the new one.
		[Fact]
		public void ResolutionChangeRevertsUnlessConfirmed()
		{
			string screen = Run("set Res.mWidth 800", "set Res.mHeight 600", "set Res.mRefresh 60", "call Sims3.UI.UIManager.ChangeResolution Res false");
			Assert.Contains("Text 0x3 \"15 Ui/Caption/Options:Seconds\"", screen);
			Assert.Equal(800f, UIManager.ScreenArea.Width);
			Run("click 2");
			Assert.Equal(1024f, UIManager.ScreenArea.Width);
			Run("call Sims3.UI.UIManager.ChangeResolution Res false", "click 1");
			Assert.Equal(800f, UIManager.ScreenArea.Width);
			Run("set Res.mWidth 1024", "set Res.mHeight 768", "call Sims3.UI.UIManager.ChangeResolution Res false", "click 1");
			Assert.Equal(1024f, UIManager.ScreenArea.Width);
		}

		// The list picker lists the items and answers the object of the one picked; OK waits for a pick.
		[Theory]
		[InlineData(1, "Table")]
		[InlineData(2, "Lamp")]
		public void ListPickerAnswersTheItemPicked(int item, string answer)
		{
			string screen = Run("set Objs 3", "set Objs.1.mName Chair", "set Objs.1.mObject chair", "set Objs.2.mName Table", "set Objs.2.mObject Table",
				"set Objs.3.mName Lamp", "set Objs.3.mObject Lamp", "call Sims3.UI.ObjectListPickerDialog.Show Objs");
			Assert.Matches("Text 0x0 \"Chair\"\\n.*Text 0x0 \"Table\"\\n.*Text 0x0 \"Lamp\"", screen);
			Assert.Contains("Button 0x2 \"OK\" [disabled]", screen);
			screen = Run("pick 1 " + item);
			Assert.Contains("Button 0x2 \"OK\"\n", screen);
			screen = Run("click 2");
			Assert.Contains("Sims3.UI.ObjectListPickerDialog.Show => " + answer + "\n", screen);
		}

		// OK by its trigger with nothing picked answers nothing; so does cancel after a pick.
		[Theory]
		[InlineData("trigger 0x042B0000")]
		[InlineData("pick 1 1|click 3")]
		public void ListPickerAnswersNothingUnlessAnItemIsPicked(string input)
		{
			Run("set Objs 2", "set Objs.1.mName Chair", "set Objs.1.mObject chair", "set Objs.2.mName Table", "set Objs.2.mObject Table",
				"call Sims3.UI.ObjectListPickerDialog.Show Objs");
			string screen = Run(input.Split('|'));
			Assert.Contains("Sims3.UI.ObjectListPickerDialog.Show => null\n", screen);
		}

		// Two services, neither active (an accepted one stays active in the game's objects).
		private static void SetServices()
		{
			Run("set ServicesModel.GetServices 2", "set ServicesModel.GetServices.1.mName Maid", "set ServicesModel.GetServices.1.mPrice 50",
				"set ServicesModel.GetServices.2.mName Repairman", "set ServicesModel.GetServices.2.mPrice 80", "set ServicesModel.GetServices.2.mActive false",
				"set ServicesModel.GetTotalFunds 1000", "set ServicesModel.CanRequestServiceFromPhone true", "set ServicesModel.MakeServiceRequest true");
		}

		// The services table lists both services; Accept waits for a row; the second row picked is the one requested.
		[Fact]
		public void ServicesRequestTheServicePicked()
		{
			SetServices();
			string screen = Run("call Sims3.UI.ServicesController.Show 7");
			Assert.Matches("Text 0x1 \"Maid\"\\n(.*\\n)*.*Text 0x1 \"Repairman\"\\n", screen);
			Assert.Contains("Button 0x6D4DC02 \"Accept\" [disabled]", screen);
			screen = Run("pick 0x06D4DC01 2");
			Assert.Contains("Button 0x6D4DC02 \"Accept\"\n", screen);
			screen = Run("click 0x06D4DC02");
			Assert.Contains("Sims3.UI.ServicesController.Show => True", screen);
			Assert.Equal("ServicesModel.MakeServiceRequest(ServicesModel.GetServices.2) => true", Calls().Last(c => c.StartsWith("ServicesModel.")));
		}

		// A service dearer than the funds cannot be accepted.
		[Fact]
		public void ServicesRefuseAServiceBeyondTheFunds()
		{
			SetServices();
			string screen = Run("set ServicesModel.GetTotalFunds 60", "call Sims3.UI.ServicesController.Show 7", "pick 0x06D4DC01 2");
			Assert.Contains("Button 0x6D4DC02 \"Accept\" [disabled]", screen);
			// Enter does not accept it either.
			Assert.DoesNotContain("ServicesController.Show =>", Run("trigger 0x042B0000"));
			screen = Run("pick 0x06D4DC01 0");
			Assert.Contains("Button 0x6D4DC02 \"Accept\"\n", screen);
			screen = Run("click 0x06D4DC03");
			Assert.Contains("Sims3.UI.ServicesController.Show => False", screen);
		}

		// When the phone cannot call the service, nothing is requested.
		[Fact]
		public void ServicesRequestNothingWhenThePhoneCannotCall()
		{
			SetServices();
			Run("set ServicesModel.CanRequestServiceFromPhone false", "call Sims3.UI.ServicesController.Show 7", "pick 0x06D4DC01 2");
			string screen = Run("click 0x06D4DC02");
			Assert.Contains("Sims3.UI.ServicesController.Show => False", screen);
			Assert.Equal("ServicesModel.CanRequestServiceFromPhone(ServicesModel.GetServices.2) => false", Calls().Last(c => c.StartsWith("ServicesModel.")));
		}

		// The shift dialog answers the shifts set on OK, and the starting shifts on cancel.
		[Theory]
		[InlineData("click 6|click 2", "5")]
		[InlineData("click 4|click 2", "None")]
		[InlineData("click 4|click 5|click 3", "Day")]
		public void SetHoursAnswersTheShiftsSet(string clicks, string answer)
		{
			string screen = Run("set Hours.dayShiftStartText 8", "set Hours.nightShiftStartText 16", "set Hours.graveyardShiftStartText 24",
				"set Hours.nightShiftCost 12", "call Sims3.UI.SetHoursDialog.Show Day Hours");
			Assert.Contains("Button 0x4 [selected]", screen);
			Assert.Contains("Text 0x0 \"Ui/Caption/SetHoursDialog:Night (16, 24, 12)\"", screen);
			screen = Run(clicks.Split('|'));
			Assert.Contains("Sims3.UI.SetHoursDialog.Show => " + answer + "\n", screen);
		}

		// The phone's sim picker lists both sims with their relationship and answers the sim picked.
		[Fact]
		public void PhoneSimPickerAnswersTheSimPicked()
		{
			string screen = Run("set Sims 2", "set Sims.1.FirstName Ann", "set Sims.1.LastName Lee", "set Sims.1.SimDescription Ann", "set Sims.1.RelationshipText Friend",
				"set Sims.2.FirstName Bob", "set Sims.2.LastName Ray", "set Sims.2.SimDescription Bob", "set Sims.2.RelationshipText Enemy",
				"call Sims3.UI.PhoneSimPicker.Show true PauseSimulator Sims Call OK Cancel");
			Assert.Matches("\"Ui/Caption/ObjectPicker:FirstLastName \\(Ann, Lee\\)\"\\n.*\\n.*\"Friend\"\\n(.*\\n)*.*\"Ui/Caption/ObjectPicker:FirstLastName \\(Bob, Ray\\)\"\\n.*\\n.*\"Enemy\"", screen);
			Assert.Contains("Button 0x2 \"OK\" [disabled]", screen);
			screen = Run("pick 0x5EF6BD0 2");
			Assert.Contains("Button 0x2 \"OK\"\n", screen);
			screen = Run("click 2");
			Assert.Contains("Sims3.UI.PhoneSimPicker.Show => [\"Bob\"]", screen);
		}

		// A coworker gets a tab of its own beside All; cancel answers nothing.
		[Fact]
		public void PhoneSimPickerFilesCoworkersAndAnswersNothingOnCancel()
		{
			string screen = Run("set Sims 2", "set Sims.1.FirstName Ann", "set Sims.2.FirstName Bob", "set Sims.2.CoWorker true",
				"call Sims3.UI.PhoneSimPicker.Show true PauseSimulator Sims Call OK Cancel");
			Assert.Equal(2, screen.Split("FilterTabControl").Length - 1);
			screen = Run("pick 0x5EF6BD0 0", "click 3");
			Assert.Contains("Sims3.UI.PhoneSimPicker.Show => null\n", screen);
		}

		// Frames after the given real time, as the game's clock runs meanwhile.
		private static string FramesAfter(int milliseconds)
		{
			Thread.Sleep(milliseconds);
			return Host.Frames(2);
		}

		// Two notices of two categories are filed under their tabs; the newest of the first shows; the hidden one goes
		// when its own timeout passes (tuned short here, as the game's tuning may), and the close button removes the shown one.
		[Fact]
		public void NotificationsAreFiledShownClosedAndTimedOut()
		{
			FieldInfo timeout = typeof(Notification).GetField("kIndividualTimeout", BindingFlags.NonPublic | BindingFlags.Static);
			object tuned = timeout.GetValue(null);
			timeout.SetValue(null, 2f);
			// A notice's own timeout stands still while a window is modal: one left modal by another test is set aside meanwhile.
			WindowBase modal = UIManager.GetModalWindow();
			if (modal != null)
			{
				UIManager.EndModal(modal);
			}
			try
			{
				Run("set HudModel.CurrentGameSpeed Normal", "call Sims3.UI.NotificationManager.Load", "set Fmt.mText \"Bills are due\"", "set Fmt.mStyle kSystemMessage",
					"call Sims3.UI.StyledNotification.Show Fmt", "call Sims3.UI.TutorialetteNotification.Show Lesson/Moving 3");
				string screen = FramesAfter(700);
				Assert.Contains("Button 0x994F903 \"Information\" [selected]\n", screen);
				Assert.Contains("Button 0x994F904 \"Lessons\"\n", screen);
				Assert.Contains("Text 0x6 \"Bills are due\"", screen);
				Assert.DoesNotContain("Lesson/Moving", screen);
				screen = FramesAfter(1600);
				Assert.Contains("Button 0x994F904 \"Lessons\" [disabled]", screen);
				Assert.Contains("Text 0x6 \"Bills are due\"", screen);
				screen = Run("click 20");
				Assert.DoesNotContain("Window 0x994F90B", screen);
			}
			finally
			{
				if (modal != null)
				{
					UIManager.BeginModal(modal);
				}
				timeout.SetValue(null, tuned);
				Run("call Sims3.UI.NotificationManager.Unload");
			}
		}

		// Closing the shown notice brings up the other category's; paging is hidden with one notice a category.
		[Fact]
		public void ClosingANoticeShowsTheOtherCategory()
		{
			Run("set HudModel.CurrentGameSpeed Normal", "call Sims3.UI.NotificationManager.Load", "set Fmt.mText Hello", "set Fmt.mStyle kSimTalking",
				"call Sims3.UI.StyledNotification.Show Fmt", "call Sims3.UI.TutorialetteNotification.Show Lesson/Moving 3");
			string screen = FramesAfter(700);
			Assert.Contains("Button 0x994F905 \"Chatty\" [selected]", screen);
			Assert.DoesNotContain("Button 0x994F900", screen);
			screen = Run("click 20");
			Assert.Contains("Button 0x994F904 \"Lessons\" [selected]", screen);
			Assert.Contains("Text 0x6 \"Lesson/Moving\"", screen);
			Assert.Contains("Button 0x994F905 \"Chatty\" [disabled]", screen);
			Run("call Sims3.UI.NotificationManager.Unload");
		}

		private static void SetLessons()
		{
			Run("set TutorialModel.Tutorialettes 2", "set TutorialModel.Tutorialettes.1.mName Skills", "set TutorialModel.Tutorialettes.1.mPages 3",
				"set TutorialModel.Tutorialettes.1.mPages.1.mText SkillPage1", "set TutorialModel.Tutorialettes.1.mPages.1.mImage skill1",
				"set TutorialModel.Tutorialettes.1.mPages.2.mText SkillPage2", "set TutorialModel.Tutorialettes.1.mPages.2.mImage skill2",
				"set TutorialModel.Tutorialettes.1.mPages.3.mText SkillPage3", "set TutorialModel.Tutorialettes.1.mPages.3.mImage skill3",
				"set TutorialModel.Tutorialettes.2.mName Moving", "set TutorialModel.Tutorialettes.2.mIndex 1", "set TutorialModel.Tutorialettes.2.mPages 1",
				"set TutorialModel.Tutorialettes.2.mPages.1.mText MovePage1", "set TutorialModel.Tutorialettes.2.mPages.1.mImage move1");
		}

		// The lesson browser lists the lessons by name; the second picked and a page turned tell the game name, page and count.
		[Fact]
		public void LessonBrowserPagesThroughTheLessonPicked()
		{
			SetLessons();
			string screen = Run("call Sims3.UI.TutorialetteDialog.Show");
			Assert.Matches("Text 0xC0000011 \"Moving\"\\n.*\\n.*Text 0xC0000011 \"Skills\"", screen);
			screen = Run("pick 0x10 1");
			Assert.Contains("Text 0x9 \"SkillPage1\"", screen);
			Assert.Equal("TutorialModel.OnPageUpdated(\"Skills\", 0, 3)", Calls().Last(c => c.StartsWith("TutorialModel.")));
			screen = Run("click 5");
			Assert.Contains("Text 0x4 \"2/3\"", screen);
			Assert.Contains("Text 0x9 \"SkillPage2\"", screen);
			Assert.Equal("TutorialModel.OnPageUpdated(\"Skills\", 1, 3)", Calls().Last(c => c.StartsWith("TutorialModel.")));
			screen = Run("click 6", "click 2");
			Assert.Equal("TutorialModel.OnPageUpdated(\"Skills\", 0, 3)", Calls().Last(c => c.StartsWith("TutorialModel.")));
			Assert.DoesNotContain("SkillPage", screen);
		}

		// A lesson asked for by its index opens at its first page; a lesson of one page has no page buttons.
		[Fact]
		public void LessonBrowserOpensTheLessonAskedFor()
		{
			SetLessons();
			Host.Execute("call Sims3.UI.TutorialetteDialog.Show 1");
			string screen = Host.Frames(2);
			Assert.Contains("Text 0x9 \"MovePage1\"", screen);
			Assert.DoesNotContain("Window 0x7", screen);
			Run("click 2");
		}

		// The tutorial bubble shows its text with Next disabled; its close button quits the tutorial; Close takes it down.
		[Fact]
		public void TutorialBubbleShowsItsTextAndCloses()
		{
			string screen = Run("call Sims3.UI.TutorialBubbleDialog.Show Tut/Hello 0x8FEFFA02 true None false 0");
			Assert.Contains("Text 0x2 \"Tut/Hello\"", screen);
			Assert.Contains("Button 0x3 \"Next\" [disabled]", screen);
			Run("click 13");
			Assert.Equal("TutorialModel.QuitTutorial()", Calls().Last(c => c.StartsWith("TutorialModel.")));
			screen = Run("call Sims3.UI.TutorialBubbleDialog.Close");
			Assert.DoesNotContain("Tut/Hello", screen);
		}

		// The control mask covers the HUD's controls; showing a control lifts its mask, hiding it masks it again.
		[Fact]
		public void ControlMaskLiftsAndRestoresTheMaskOfTheControlNamed()
		{
			string screen = Run("call Sims3.UI.TutorialControlMask.Show");
			Assert.Contains("Window 0x10000002 \"Mask\"", screen);
			screen = Run("call Sims3.UI.TutorialControlMask.ShowControl Buy false");
			Assert.DoesNotContain("Window 0x10000002", screen);
			Assert.Contains("Window 0x1000000C \"Mask\"", screen);
			Assert.Contains("Sims3.UI.TutorialControlMask.IsVisible => True", Run("call Sims3.UI.TutorialControlMask.IsVisible Buy"));
			Assert.Contains("Sims3.UI.TutorialControlMask.IsVisible => False", Run("call Sims3.UI.TutorialControlMask.IsVisible Options"));
			screen = Run("call Sims3.UI.TutorialControlMask.HideControl Buy");
			Assert.Contains("Window 0x10000002 \"Mask\"", screen);
			screen = Run("call Sims3.UI.TutorialControlMask.Hide Close");
			Assert.DoesNotContain("\"Mask\"", screen);
		}

		// Runs the body over live mode, then leaves it, the pointer off screen.
		private static void OverLiveMode(Action body)
		{
			try
			{
				Host.Enter(Responder.GameSubState.LiveMode, 0);
				body();
			}
			finally
			{
				// A picker the body left up is cancelled.
				if (UIManager.GetModalWindow() != null)
				{
					Host.Execute("trigger 0x042B0001");
				}
				Host.Enter(Responder.GameSubState.None, 0);
				Host.NativeUI.SetCursorPosition(new Vector2(-1f, -1f));
			}
		}

		// Over live mode, the map location picker shows the two locations the game puts on the map as
		// its own tags; the second clicked shows its name and address, and confirmed is the one answered.
		[Fact]
		public void MapTagPickerAnswersTheLocationConfirmed()
		{
			OverLiveMode(() =>
			{
				string screen = Run("set Infos 2", "set Infos.1.TagType Venue", "set Infos.1.LotName Park", "set Infos.1.AlwaysShow true", "set Infos.1.ObjectGuid 41",
					"set Infos.2.TagType CommunityLot", "set Infos.2.LotName Gym", "set Infos.2.LotAddress \"2 Oak St\"", "set Infos.2.AlwaysShow true", "set Infos.2.ObjectGuid 42",
					"call Sims3.UI.MapTagPickerDialog.Show Infos \"Invite where?\" \"Invite here?\"");
				Assert.Contains("Text 0x6A1BA70 \"Invite where?\"", screen);
				Assert.DoesNotContain("Confirm", screen);
				// Asked to refresh its map, the game's map shows the picker's tags in place of its own.
				screen = Run("set MapTagsModel.GetCurrentMapTags Sims3.UI.MapTagPickerDialog.Instance.GetCurrentMapTags()", "raise MapTagsModel.MapTagRefreshAll");
				Assert.Equal(2, screen.Split("MapTagWin 0x0").Length - 1);
				screen = Run("mouse 0x10 up");
				Assert.Contains("Text 0x6A1BA72 \"Gym\"", screen);
				Assert.Contains("Text 0x6A1BA77 \"2 Oak St\"", screen);
				screen = Run("click 0x6A1BA75");
				Assert.Contains("Sims3.UI.MapTagPickerDialog.Show => Infos.2\n", screen);
			});
		}

		// A lot that is not available is refused when clicked: no confirm panel comes up, and cancel answers nothing.
		[Fact]
		public void MapTagPickerRefusesAnUnavailableLot()
		{
			OverLiveMode(() =>
			{
				Run("set Infos 1", "set Infos.1.TagType UnavailableEmptyLot", "set Infos.1.LotName Field", "set Infos.1.AlwaysShow true", "set Infos.1.ObjectGuid 43",
					"call Sims3.UI.MapTagPickerDialog.Show Infos Where? Here?");
				Assert.Contains("MapTagWin 0x0", Run("set MapTagsModel.GetCurrentMapTags Sims3.UI.MapTagPickerDialog.Instance.GetCurrentMapTags()", "raise MapTagsModel.MapTagRefreshAll"));
				string screen = Run("mouse 0x10 up");
				Assert.DoesNotContain("Field", screen);
				screen = Run("click 0xAF201");
				Assert.Contains("Sims3.UI.MapTagPickerDialog.Show => null\n", screen);
			});
		}

		// With exclusive access ticked, a lot picked again is offered at the exclusive price: beyond the funds it cannot be confirmed.
		[Fact]
		public void MapTagPickerKeepsTheExclusivePriceOfALotPickedAgain()
		{
			OverLiveMode(() =>
			{
				Run("set Infos 1", "set Infos.1.TagType CommunityLot", "set Infos.1.LotName Gym", "set Infos.1.Cost 100", "set Infos.1.AlwaysShow true",
					"set Infos.1.ObjectGuid 42", "set HudModel.HouseholdFunds 150", "call Sims3.UI.MapTagPickerDialog.Show Infos Where? Here? true 2 false",
					"set MapTagsModel.GetCurrentMapTags Sims3.UI.MapTagPickerDialog.Instance.GetCurrentMapTags()", "raise MapTagsModel.MapTagRefreshAll");
				Assert.Contains("Button 0x6A1BA75 \"Confirm\" [disabled]", Run("mouse 0x10 up", "click 0x6A1BA7F"));
				string screen = Run("click 0xAF202", "mouse 0x10 up");
				Run("click 0xAF201");
				Assert.Contains("Text 0x6A1BA78 \"Gameplay/Objects/Electronics/Phone/CallInviteToLot:CostToRent §200\"", screen);
				Assert.Contains("Button 0x6A1BA75 \"Confirm\" [disabled]", screen);
			});
		}

		// The combo box prompt starts on the entry whose value is the default and answers the value of the
		// entry picked, the second here; cancel answers nothing.
		[Fact]
		public void ComboSelectionAnswersTheEntryPicked()
		{
			Run("set Items 2", "set Items.1.Key Ann", "set Items.1 a1", "set Items.2.Key Bob", "set Items.2 b2");
			string screen = Run("call Sims3.UI.ComboSelectionDialog.Show \"Who?\" Items a1", "pick 2 1", "click 3");
			Assert.Contains("Sims3.UI.ComboSelectionDialog.Show => b2\n", screen);
			screen = Run("call Sims3.UI.ComboSelectionDialog.Show \"Who?\" Items b2", "click 4");
			Assert.Contains("Sims3.UI.ComboSelectionDialog.Show => null\n", screen);
		}

		// The colour picker answers the colour set by its red, green and blue values, or the old colour on cancel.
		[Theory]
		[InlineData("click 0x72C62D03", "True, color = (1, 0.24999945, 0.19999999)")]
		[InlineData("click 0x72C62D04", "False, color = (0.5, 0.25, 0)")]
		public void ColorPickerAnswersTheColourChosen(string button, string answer)
		{
			string screen = Run("set Col.x 0.5", "set Col.y 0.25", "set Col.z 0", "call Sims3.UI.ColorPickerDialog.Show Col swatch");
			Assert.Matches("TextEdit 0x72C62D11 \"128\"\\n.*TextEdit 0x72C62D12 \"64\"\\n.*TextEdit 0x72C62D13 \"0\"", screen);
			Run("type 0x72C62D11 255", "enter 0x72C62D11", "type 0x72C62D13 51", "enter 0x72C62D13");
			screen = Run(button);
			Assert.Contains("Sims3.UI.ColorPickerDialog.Show => " + answer + "\n", screen);
		}

		// A colour value refuses letters, and one beyond 255 is taken as 255.
		[Fact]
		public void ColorPickerKeepsValuesInRange()
		{
			Run("set Col.x 0", "set Col.y 0", "set Col.z 0", "call Sims3.UI.ColorPickerDialog.Show Col swatch");
			string screen = Run("type 0x72C62D12 abc");
			Assert.Contains("TextEdit 0x72C62D12 \"0\"", screen);
			screen = Run("type 0x72C62D12 300", "enter 0x72C62D12");
			Assert.Contains("TextEdit 0x72C62D12 \"255\"", screen);
			screen = Run("click 0x72C62D03");
			Assert.Contains("Sims3.UI.ColorPickerDialog.Show => True, color = (0, 1, 5.9604645E-08)", screen);
		}
	}
}
