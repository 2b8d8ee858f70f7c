// Stand-in for the host: a saved set of colours (hair, makeup, coat or material colour preset); a preset's colours
// are what the start set for the call ("ColorInfo.FromResourceKey(KEY).Colors"), else none.
using System.Collections;
using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.Metadata
{
	public class ColorInfo
	{
		public enum PreferredUse
		{
			All,
			BOTH,
			CAS,
			HairOnly,
			MakeupOnly,
			Makeup,
			HairColorCoat,
			CoatColors,
			Other
		}

		public enum eUsageSubCategory
		{
			Hair,
			HairTint,
			Styling,
			Eyebrows,
			Eyeliner,
			Eyeshadow,
			Blush,
			Lipstick,
			Skin,
			Coat,
			CoatColor,
			PetCommonPelt,
			PetCoatNoColorField
		}

		public Color[] Colors = new Color[0];
		public string[] Fabrics = new string[0];
		public PreferredUse Usage;
		public eUsageSubCategory UsageSubCategory;
		public bool Favorite;
		public uint FavoriteContentType;

		public ResourceKey SaveCASPreset()
		{
			return ResourceKey.kInvalidResourceKey;
		}

		public ResourceKey SaveHairPreset()
		{
			return ResourceKey.kInvalidResourceKey;
		}

		public ResourceKey SaveMakeupPreset(eUsageSubCategory subCategory)
		{
			return ResourceKey.kInvalidResourceKey;
		}

		public bool ShareColorInfo(string name, string description, ResourceTypes type)
		{
			return false;
		}

		public static bool ShareColorInfo(string name, string description, ResourceKey preset, ResourceTypes type)
		{
			return false;
		}

		public static ColorInfo FromResourceKey(ResourceKey key)
		{
			return UserToolUtils.CatalogAnswer("ColorInfo.FromResourceKey(" + key + ")", new ColorInfo());
		}

		public static List<ResourceKey> GetColorInfos(ResourceTypes type)
		{
			return new List<ResourceKey>();
		}

		public static void DeletePreset(ResourceKey key)
		{
		}

		public static ColorInfo ExtractColorInfo(Complate complate)
		{
			return new ColorInfo();
		}

		public static Complate ApplyColorInfo(ColorInfo colorInfo)
		{
			return new Complate();
		}

		public static ArrayList ApplyColorInfoToComplates(ColorInfo colorInfo)
		{
			return new ArrayList();
		}
	}
}
