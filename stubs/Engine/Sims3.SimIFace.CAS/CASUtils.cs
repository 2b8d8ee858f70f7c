// Stand-in for the host: Create-a-Sim helpers; part data comes from resources that are not present here, and a
// part's presets (strings and ids, the same for every part) are what the start set under "CASUtils.PartDataGetPreset"
// and "CASUtils.PartDataGetPresetId", else none.
using System.Collections.Generic;

namespace Sims3.SimIFace.CAS
{
	public static class CASUtils
	{
		public static CASAGSAvailabilityFlags CASAGSAvailabilityFlagsFromCASAgeGenderFlags(CASAgeGenderFlags flags)
		{
			CASAgeGenderFlags age = flags & CASAgeGenderFlags.AgeMask;
			switch (flags & CASAgeGenderFlags.SpeciesMask)
			{
				case CASAgeGenderFlags.Human:
					switch (age)
					{
						case CASAgeGenderFlags.Baby:
							return CASAGSAvailabilityFlags.HumanBaby;
						case CASAgeGenderFlags.Toddler:
							return CASAGSAvailabilityFlags.HumanToddler;
						case CASAgeGenderFlags.Child:
							return CASAGSAvailabilityFlags.HumanChild;
						case CASAgeGenderFlags.Teen:
							return CASAGSAvailabilityFlags.HumanTeen;
						case CASAgeGenderFlags.YoungAdult:
							return CASAGSAvailabilityFlags.HumanYoungAdult;
						case CASAgeGenderFlags.Adult:
							return CASAGSAvailabilityFlags.HumanAdult;
						case CASAgeGenderFlags.Elder:
							return CASAGSAvailabilityFlags.HumanElder;
					}
					break;
				case CASAgeGenderFlags.Horse:
					return PetFlags(age, CASAGSAvailabilityFlags.HorseChild, CASAGSAvailabilityFlags.HorseAdult, CASAGSAvailabilityFlags.HorseElder);
				case CASAgeGenderFlags.Cat:
					return PetFlags(age, CASAGSAvailabilityFlags.CatChild, CASAGSAvailabilityFlags.CatAdult, CASAGSAvailabilityFlags.CatElder);
				case CASAgeGenderFlags.Dog:
					return PetFlags(age, CASAGSAvailabilityFlags.DogChild, CASAGSAvailabilityFlags.DogAdult, CASAGSAvailabilityFlags.DogElder);
				case CASAgeGenderFlags.LittleDog:
					return PetFlags(age, CASAGSAvailabilityFlags.LittleDogChild, CASAGSAvailabilityFlags.LittleDogAdult, CASAGSAvailabilityFlags.LittleDogElder);
			}
			return (CASAGSAvailabilityFlags)0;
		}

		private static CASAGSAvailabilityFlags PetFlags(CASAgeGenderFlags age, CASAGSAvailabilityFlags child, CASAGSAvailabilityFlags adult, CASAGSAvailabilityFlags elder)
		{
			switch (age)
			{
				case CASAgeGenderFlags.Child:
					return child;
				case CASAgeGenderFlags.Adult:
					return adult;
				case CASAgeGenderFlags.Elder:
					return elder;
			}
			return (CASAGSAvailabilityFlags)0;
		}

		public static bool DesignPresetCompare(string presetA, string presetB)
		{
			return string.Equals(presetA, presetB);
		}

		public static Color[] ExtractHairColor(string preset)
		{
			return new Color[0];
		}

		public static string ReplaceHairColors(string preset, Color[] colors)
		{
			return preset;
		}

		public static ResourceKey GetSkinToneRampKey(ResourceKey skinToneKey)
		{
			return ResourceKey.kInvalidResourceKey;
		}

		public static string PartDataGetName(ResourceKey partKey)
		{
			return string.Empty;
		}

		public static uint PartDataNumPresets(ResourceKey partKey)
		{
			return (uint)UserToolUtils.CatalogAnswer("CASUtils.PartDataGetPreset", new List<string>()).Count;
		}

		public static string PartDataGetPreset(ResourceKey partKey, uint index)
		{
			List<string> presets = UserToolUtils.CatalogAnswer("CASUtils.PartDataGetPreset", new List<string>());
			return index < presets.Count ? presets[(int)index] : null;
		}

		public static uint PartDataGetPresetId(ResourceKey partKey, uint index)
		{
			List<uint> ids = UserToolUtils.CatalogAnswer("CASUtils.PartDataGetPresetId", new List<uint>());
			return index < ids.Count ? ids[(int)index] : 0u;
		}


		public static bool PartDataIsUserPreset(ResourceKey partKey, uint presetId)
		{
			return false;
		}
	}
}
