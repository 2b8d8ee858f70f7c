/*
 * Career picker model tied to a sim and to the object it was opened from. It lists occupation
 * entries, localizes their details, records the chosen career and toggles a location view.
 */
using Sims3.SimIFace;
using Sims3.UI.Hud;
using System.Collections.Generic;

namespace Sims3.UI
{
	public interface ICareerSelectionModel
	{
		ObjectGuid SimGuid
		{
			get;
		}

		ObjectGuid InteractionObjectGuid
		{
			get;
		}

		List<IOccupationEntry> CareerSelectionEntries
		{
			get;
		}

		string LocalizeCareerDetails(string jobDetails);

		void CareerSelected(IOccupationEntry career);

		bool SeeLocation
		{
			get;
		}

		void SetLocation(bool seeLocation, int currentIndex);

		string GetCareerIcon(ulong name);

		string RandomStageName
		{
			get;
		}
	}
}
