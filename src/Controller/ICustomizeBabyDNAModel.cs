/*
 * Declares the model for customizing a baby's gender, hair color, eye color and traits. The
 * GetBaby methods return the same four values that SetCustomizedBabyData and
 * SetCurrnetCustomizedBabyUIData accept. Traits travel as ITraitEntryInfo lists, and
 * GetTraitsFromTraitID fills a caller's list by ref from raw ulong trait ids. Hair color presets
 * can be looked up with or without an explicit color list.
 */
using System.Collections.Generic;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;
using Sims3.UI.Hud;

namespace Sims3.UI.Controller
{
	public interface ICustomizeBabyDNAModel
	{
		CASPart GetEyePart();
		List<ITraitEntryInfo> GetCurrentTraits();
		bool IsFemale();
		IEnumerable<ITraitEntryInfo> GetDictionaryTraits();
		ISimDescription GetSimDescription();
		int FindCurrentHairColorPresetIndex();
		int FindCurrentHairColorPresetIndex(List<Color> colors);
		int FindCurrentAdvancedColorPresetIndex();
		void SetUpSim(ulong simID);
		void SetCustomizedBabyData(CASAgeGenderFlags gender, Color[] hairColor, CASPartPreset eyeColorPartPreset, List<ITraitEntryInfo> currentTraits);
		void GetTraitsFromTraitID(List<ulong> inTraitID, ref List<ITraitEntryInfo> outCurrentTraits);
		bool IsBabyAlreadyCustomized();
		CASPartPreset GetEyeColorPreset();
		void SetCurrnetCustomizedBabyUIData(CASAgeGenderFlags gender, Color[] hairColor, CASPartPreset eyeColorPartPreset, List<ITraitEntryInfo> currentTraits);
		List<ITraitEntryInfo> GetRandomTraits();
		void SetUpAdvancedHairColor(List<Color> mAdvancedHairColors);
		void RefreshSelection();
		bool HasCustomizedColorBeenSet();
		CASAgeGenderFlags GetBabyGender();
		Color[] GetBabyHairColor();
		CASPartPreset GetBabyEyeColor();
		List<ITraitEntryInfo> GetBabyTraits();
	}
}
