// Stand-in for the host: the engine's object and CAS part designer (design presets, patterns, compositors).
using System.Collections.Generic;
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

		// The designs committed to objects, and for undo each one's object with the committed design it replaced (null: none).
		private static readonly Dictionary<ulong, string> sDesigns = new Dictionary<ulong, string>();
		private static readonly Stack<KeyValuePair<ObjectGuid, string>> sReplaced = new Stack<KeyValuePair<ObjectGuid, string>>();

		// Saving commits the preset to the object being designed.
		public static void EndDesigning(bool save, string preset)
		{
			if (save && sObject.IsValid)
			{
				string replaced;
				sDesigns.TryGetValue(sObject.Value, out replaced);
				sReplaced.Push(new KeyValuePair<ObjectGuid, string>(sObject, replaced));
				sDesigns[sObject.Value] = preset;
			}
		}

		// The designs that design swaps show on objects, over the ones committed; null takes one off.
		private static readonly Dictionary<ulong, string> sShown = new Dictionary<ulong, string>();

		internal static void ShowDesign(ObjectGuid objectGuid, string preset)
		{
			sShown.Remove(objectGuid.Value);
			if (preset != null)
			{
				sShown[objectGuid.Value] = preset;
			}
		}

		// The engine's undo takes back the last design committed.
		internal static void UndoDesign()
		{
			if (sReplaced.Count > 0)
			{
				KeyValuePair<ObjectGuid, string> replaced = sReplaced.Pop();
				sDesigns.Remove(replaced.Key.Value);
				if (replaced.Value != null)
				{
					sDesigns[replaced.Key.Value] = replaced.Value;
				}
			}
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

		// The design shown on the object, else the one committed to it, else the preset the start sets under "ObjectDesigner.GetObjectDesignPreset", else none.
		public static string GetObjectDesignPreset(ObjectGuid objectGuid)
		{
			string preset;
			if (sShown.TryGetValue(objectGuid.Value, out preset) || sDesigns.TryGetValue(objectGuid.Value, out preset))
			{
				return preset;
			}
			return UserToolUtils.CatalogAnswer<string>("ObjectDesigner.GetObjectDesignPreset", null);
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
