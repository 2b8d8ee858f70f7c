// Stand-in for the host: the engine's object and CAS part designer (design presets, patterns, compositors).
using Sims3.SimIFace.CustomContent;

namespace Sims3.SimIFace
{
	public static class ObjectDesigner
	{
		// uint.MaxValue is the id and index the callers read as "no preset".
		private const uint kNoPreset = uint.MaxValue;

		public static bool IsProcessing
		{
			get { return false; }
		}

		// The object being designed: the one set last.
		private static ObjectGuid sObject = ObjectGuid.InvalidObjectGuid;

		public static ObjectGuid CurrentObject
		{
			get { return sObject; }
		}

		public static ObjectGuid OriginalObject
		{
			get { return ObjectGuid.InvalidObjectGuid; }
		}

		public static uint CurrentSubsort
		{
			get { return 0; }
		}

		public static uint DefaultPresetId
		{
			get { return kNoPreset; }
		}

		public static uint NumDesignPresets
		{
			get { return 0; }
		}

		public static void SetObject(ObjectGuid objectGuid)
		{
			sObject = objectGuid;
		}

		public static void SetCASPart(ResourceKey partKey)
		{
		}

		public static void SetBuildBuyProduct(eDesignModeType type, ResourceKey productKey, ResourceKey presetKey)
		{
		}

		public static void SetPattern(ResourceKey patternKey, ResourceKey presetKey)
		{
		}

		public static void EndDesigning(bool save)
		{
		}

		public static void EndDesigning(bool save, string preset)
		{
		}

		public static void UpdateTextures()
		{
		}

		public static uint AddDesignPreset(string preset)
		{
			return kNoPreset;
		}

		public static uint AddDesignPreset(string preset, uint subsort)
		{
			return kNoPreset;
		}

		public static void RemoveDesignPresetById(uint presetId)
		{
		}

		public static string GetDesignPreset(uint index)
		{
			return null;
		}

		// The preset of an object the start sets under "ObjectDesigner.GetObjectDesignPreset", else none.
		public static string GetObjectDesignPreset(ObjectGuid objectGuid)
		{
			return (string)UserToolUtils.Catalog?.Invoke("ObjectDesigner.GetObjectDesignPreset", typeof(string));
		}

		public static string GetBuildBuyDesignPreset(eDesignModeType type, Vector3 point)
		{
			return null;
		}

		public static uint GetDesignPresetIdFromIndex(uint index)
		{
			return kNoPreset;
		}

		public static uint GetDesignPresetIndexFromId(uint presetId)
		{
			return kNoPreset;
		}

		public static uint GetDesignPresetIndexFromKeyAndId(ResourceKey key, uint presetId)
		{
			return kNoPreset;
		}

		public static uint GetSubsort(uint index)
		{
			return 0;
		}

		public static bool IsUserDesignPreset(uint index)
		{
			return false;
		}

		public static bool IsUserColorInfoPreset(ResourceKey key)
		{
			return false;
		}

		public static ResourceKeyContentCategory GetPresetContentCategory(uint index)
		{
			return ResourceKeyContentCategory.kInvalid;
		}

		public static ResourceKeyContentCategory GetPresetContentCategoryFromKey(ResourceKey key, uint index)
		{
			return ResourceKeyContentCategory.kInvalid;
		}

		// Sharing needs the online service, which is not connected.
		public static bool ShareDesignPreset(string name, string preset, string description, uint presetId)
		{
			return false;
		}

		public static bool ShareDesignPreset(string name, string preset, string description, uint subsort, uint presetId)
		{
			return false;
		}

		public static ResourceKey GetPatternKey(string patternName)
		{
			return ResourceKey.kInvalidResourceKey;
		}

		public static void SetNewPattern(string variableName, byte[] data)
		{
		}

		public static void SetNewCompositor(string mapName, byte[] data)
		{
		}

		public static void SetThumbnailCompositor(ulong hash, byte[] smallData, byte[] largeData)
		{
		}

		public static void SetDesignPresetCompositor(byte[] data)
		{
		}

		public static void SetHairSwatchCompositor(byte[] data)
		{
		}

		public static bool AreSharedCompositorsValid()
		{
			return false;
		}

		public static bool IsHairSwatchCompositorValid()
		{
			return false;
		}

		public static uint GetPatternThumbnail(ulong compositorHash, ulong patternId, byte[] data)
		{
			return 0;
		}

		public static void CreateLargePatternThumbnail(ulong compositorHash, ulong patternId, byte[] data)
		{
		}

		public static void CreateDesignPresetThumbnail(uint thumbnailIndex, byte[] dataA, byte[] dataB)
		{
		}

		public static void GetHairSwatchThumbnail(string colorKey, Color root, Color baseColor, Color highlight, Color tip)
		{
		}
	}
}
