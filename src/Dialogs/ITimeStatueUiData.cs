/*
 * Declares data for a time statue panel: name, icon, image, description, requirements, perk, lot,
 * the current record holder and whether a given sim is in the holder's household.
 */
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.UI.Dialogs
{
	public interface ITimeStatueUiData
	{
		string GetStatueName();
		ResourceKey GetStatueIcon();
		ResourceKey GetStatueImage();
		string GetStatueDescription(IMiniSimDescription desc);
		IMiniSimDescription GetCurrentRecordHolder();
		bool IsRecordHolderHouseholdMember(ObjectGuid simId);
		string GetStatueRequirements();
		string GetStatuePerk();
		ObjectGuid GetStatueLotObjectGuid();
	}
}
