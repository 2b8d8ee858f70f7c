/*
 * Declares data for showing a descendant household: its ancestor sim, name, worth and size as
 * strings, its members and its lot.
 */
using System.Collections.Generic;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.UI.Dialogs
{
	public interface IDescendantHouseholdUiData
	{
		IMiniSimDescription GetAncestorSim();
		string GetHouseholdName();
		string GetHouseholdWorth();
		string GetHouseholdSize();
		List<IMiniSimDescription> GetHouseholdMembers();
		ObjectGuid GetHouseholdLotObjectGuid();
	}
}
