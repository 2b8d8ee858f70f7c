/*
 * How the play flow was entered, such as main menu, CAS, build, buy, tutorial, travel or moving;
 * Unknown is last.
 */
namespace Sims3.UI.GameEntry
{
	public enum PlayFlowStartupState
	{
		MainMenuNewGame,
		MainMenuNewGameRunTutorial,
		MainMenuSavedGame,
		InWorldChangeHousehold,
		EditTownChangeHousehold,
		ReturnFromCAS,
		ReturnFromCASTutorial,
		ReturnFromBuild,
		ReturnFromBuy,
		TutorialChooseLot,
		CancelTutorial,
		UniversityTravel,
		MovingToNewWorld,
		Unknown
	}
}
