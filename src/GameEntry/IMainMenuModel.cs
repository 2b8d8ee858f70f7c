/*
 * Declares the main menu model: loading a world, save or edit world, quitting, reading file
 * details into ref metadata, featured world telemetry and sim point updates.
 * LoadAndTransitionToWorld returns nothing, while the save-file loads return a bool.
 */
namespace Sims3.UI.GameEntry
{
	public interface IMainMenuModel
	{
		void LoadAndTransitionToWorld(string worldFile, string savename, WorldFileMetadata metadata);
		bool LoadAndTransitionToSaveGame(string saveFile, SaveGameMetadata metadata);
		bool LoadAndTransitionToEditWorld(string saveFile, SaveGameMetadata metadata);
		void TransitionToQuit();

		bool GetWorldFileDetails(ref WorldFileMetadata info);
		bool GetSaveFileDetails(ref SaveGameMetadata info);

		void SetFeaturedWorldTelemetryData(FeaturedWorldTelemetryStates state, string worldName);
		void ReportTelemetryData();

		void RequestUpdateSimPoints();

		//events
		event UpdateSimPointsCallback UpdateSimPoints;
	}
}
