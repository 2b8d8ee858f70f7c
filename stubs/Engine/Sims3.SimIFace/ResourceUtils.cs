// Stand-in for the host: resource name hashing and product/group id conversions.
using System;
using System.Text;

namespace Sims3.SimIFace
{
	public static class ResourceUtils
	{
		public static readonly ResourceTypes PatternListingTypes = ResourceTypes.ColorData;

		// The one name hash of the stand-in: FNV-1a 64-bit over the UTF-8 bytes of the lower-cased
		// name. Every ResourceKey.Create* uses it, so a resource lookup can find a layout, image
		// or XML file by its name.
		public static ulong HashString64(string name)
		{
			ulong hash = 14695981039346656037uL;
			foreach (byte b in Encoding.UTF8.GetBytes(name.ToLowerInvariant()))
			{
				hash ^= b;
				hash *= 1099511628211uL;
			}
			return hash;
		}

		public static uint HashString32(string name)
		{
			uint hash = 2166136261u;
			foreach (byte b in Encoding.UTF8.GetBytes(name.ToLowerInvariant()))
			{
				hash ^= b;
				hash *= 16777619u;
			}
			return hash;
		}

		public static uint XorFoldHashString32(string name)
		{
			ulong hash = HashString64(name);
			return (uint)(hash >> 32) ^ (uint)hash;
		}

		// The stand-in keeps a product's group id equal to its product number.
		public static uint ProductVersionToGroupId(ProductVersion version)
		{
			return (uint)version;
		}

		public static ProductVersion GroupIdToProductVersion(uint groupId)
		{
			return (ProductVersion)groupId;
		}

		public static uint ProductIdToGroupId(ProductID_CS productId)
		{
			return (uint)productId;
		}

		// The stand-in has one colour data type for every product.
		public static ResourceTypes ProductVersionToResourceType(ProductVersion version)
		{
			return ResourceTypes.ColorData;
		}

		public static bool TryConvertStringToProductId(string name, out ProductID_CS productId)
		{
			return Enum.TryParse<ProductID_CS>(name, true, out productId) && Enum.IsDefined(typeof(ProductID_CS), productId);
		}
	}
}
