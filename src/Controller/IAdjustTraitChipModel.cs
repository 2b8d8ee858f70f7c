/*
 * Declares the model for adjusting a robot's trait chips: reading a target's chips, a sim's
 * inventory chips and the unlocked slot count, then Execute, which takes a chip array. Sims are
 * addressed by ulong id.
 */
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI.Controller
{
	public interface IAdjustTraitChipModel
	{
		List<ITraitEntryInfo> GetChipsInInventory(ITraitEntryInfo[] robotChips, ulong simID);
		ITraitEntryInfo[] GetRobotChips(ulong targetSimID);
		uint GetNumberOfUnlockedChipSlots(ulong targetSimID);
		void Execute(ITraitEntryInfo[] robotChips, ulong simID, ulong targetSimID);
		bool IsTargetInHousehold(ulong actorID, ulong targetID);
		ObjectGuid GetSimGuid(ulong simID);
		string GetSimName(ulong simID);
	}
}
