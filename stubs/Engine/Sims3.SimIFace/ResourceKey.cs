// Stand-in for the host: the key of a game resource (instance, type and group ids).
using System;
using System.Globalization;

namespace Sims3.SimIFace
{
	public struct ResourceKey
	{
		public static readonly ResourceKey kInvalidResourceKey = new ResourceKey(0uL, 0u, 0u);

		// Type ids of the resources that the keys name. PNG and XML ids are the ones the UI code
		// uses for those resources; textures take the other image type that the UI tests for; the
		// layout id is the stand-in's own.
		private const uint kUILayoutTypeId = 0x00000001;
		private const uint kXMLTypeId = 0x0333406C;
		private const uint kPNGTypeId = 0x2F7D0004;
		private const uint kTextureTypeId = 0x00B2D882;

		public ulong InstanceId;
		public uint TypeId;
		public uint GroupId;

		public ResourceKey(ulong instanceId, uint typeId, uint groupId)
		{
			InstanceId = instanceId;
			TypeId = typeId;
			GroupId = groupId;
		}

		public static ResourceKey CreateUILayoutKey(string name)
		{
			return CreateUILayoutKey(name, 0u);
		}

		public static ResourceKey CreateUILayoutKey(string name, uint groupId)
		{
			return new ResourceKey(ResourceUtils.HashString64(name), kUILayoutTypeId, groupId);
		}

		public static ResourceKey CreatePNGKey(string name)
		{
			return CreatePNGKey(name, 0u);
		}

		public static ResourceKey CreatePNGKey(string name, uint groupId)
		{
			return new ResourceKey(ResourceUtils.HashString64(name), kPNGTypeId, groupId);
		}

		public static ResourceKey CreateTextureKey(string name, uint groupId)
		{
			return new ResourceKey(ResourceUtils.HashString64(name), kTextureTypeId, groupId);
		}

		public static ResourceKey CreateXMLKey(string name, uint groupId)
		{
			return new ResourceKey(ResourceUtils.HashString64(name), kXMLTypeId, groupId);
		}

		public static ResourceKey CreateOutfitKey(string name, uint groupId)
		{
			return new ResourceKey(ResourceUtils.HashString64(name), (uint)ResourceTypes.Outfit, groupId);
		}

		public static ResourceKey CreateOutfitKeyFromProductVersion(string name, ProductVersion version)
		{
			return CreateOutfitKey(name, ResourceUtils.ProductVersionToGroupId(version));
		}

		// Reads the form that ToString writes: "type:group:instance" in hex. Anything else gives
		// the invalid key.
		public static ResourceKey FromString(string text)
		{
			string[] parts = (text != null) ? text.Trim().Split(':') : new string[0];
			uint typeId;
			uint groupId;
			ulong instanceId;
			if (parts.Length == 3
				&& uint.TryParse(parts[0], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out typeId)
				&& uint.TryParse(parts[1], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out groupId)
				&& ulong.TryParse(parts[2], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out instanceId))
			{
				return new ResourceKey(instanceId, typeId, groupId);
			}
			return kInvalidResourceKey;
		}

		public static bool operator ==(ResourceKey a, ResourceKey b)
		{
			return a.InstanceId == b.InstanceId && a.TypeId == b.TypeId && a.GroupId == b.GroupId;
		}

		public static bool operator !=(ResourceKey a, ResourceKey b)
		{
			return !(a == b);
		}

		public override bool Equals(object obj)
		{
			return obj is ResourceKey && this == (ResourceKey)obj;
		}

		public override int GetHashCode()
		{
			return InstanceId.GetHashCode() ^ (int)TypeId ^ (int)(GroupId << 16);
		}

		public override string ToString()
		{
			return TypeId.ToString("X8") + ":" + GroupId.ToString("X8") + ":" + InstanceId.ToString("X16");
		}
	}
}
