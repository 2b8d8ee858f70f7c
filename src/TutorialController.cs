using System;
using Sims3.SimIFace;
using Sims3.UI;
using Sims3.UI.Hud;
using Sims3.UI.Controller;
using Sims3.UI.Dialogs;

namespace Sims3.UI
{
	/// <summary>
	/// Static hooks for tutorial steps. Each call only forwards to the HUD or the sim display
	/// singleton.
	/// </summary>
	public class TutorialController
	{
		public static void CloseRewardTraitsPanel()
		{
			HudController.Instance.InternalSetInfoState(InfoState.None);
		}

		public static void OpenRewardTraitsPanel()
		{
			HudController.Instance.InternalSetInfoState(InfoState.RewardTraits);
		}

		/// <summary>
		/// Starts listening for promise button mouseovers.
		/// When the user mouses over their Sims promise button an event should be fired.
		/// </summary>
		public static void StartListenForPromiseMouseover()
		{
			// Each start call should be paired with its stop call so the mouseover handlers are
			// removed again.
			SimDisplay.Instance.SetupPromiseMouseOverHandlers();
		}

		/// <summary>
		/// Stops listening for promise button mouseovers
		/// </summary>
		public static void StopListenForPromiseMouseover()
		{
			SimDisplay.Instance.RemovePromiseMouseOverHandlers();
		}

		/// <summary>
		/// Listens for when the user mouses over any of their moodlets
		/// </summary>
		public static void StartListenForMoodletMouseover()
		{
			SimDisplay.Instance.SetupMoodletMouseOverHandlers();
		}

		/// <summary>
		/// Stops listening for moodlet mouseovers.
		/// </summary>
		public static void StopListenForMoodletMouseover()
		{
			SimDisplay.Instance.RemoveMoodletMouseOverHandlers();
		}

		/// <summary>
		/// Listens for when the user mouses over any of their moodmeter.
		/// </summary>
		public static void StartListenForMoodMouseover()
		{
			SimDisplay.Instance.SetupMoodMeterMouseOverHandlers();
		}

		/// <summary>
		/// Stops listening for moodmeter mouseover
		/// </summary>
		public static void StopListenForMoodMouseover()
		{
			SimDisplay.Instance.RemoveMoodMeterMouseOverHandlers();
		}

		/// <summary>
		/// Gets the visible, non-empty cell by column/row
		/// </summary>
		/// <param name="column">The zero index column number near top-left</param>
		/// <param name="row">The zero index row number near top-left</param>
		/// <returns>return the cell at that location or null</returns>
		public static System.Object GetCellWindow(int column, int row)
		{
			// Returns null when there is no visible, non-empty cell at that position, so callers
			// must check the result.
			return SimDisplay.Instance.GetCellWindow(column, row);
		}
	}
}
