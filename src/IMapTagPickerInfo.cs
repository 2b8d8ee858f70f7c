/*
 * Read-only picker entry for a map tag, carrying much of IMapTag's data plus a non-proxy object
 * guid, a cost, a thumbnail and a description. Here SimsAtHomeOnLot is a bool, whereas IMapTag
 * exposes it as a list of guids.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public interface IMapTagPickerInfo
	{
		MapTagType TagType
		{
			get;
		}

		ObjectGuid ObjectGuid
		{
			get;
		}

		ObjectGuid NonProxyObjectGuid
		{
			get;
		}

		ulong LotId
		{
			get;
		}

		Vector3 Position
		{
			get;
		}

		string HoverText
		{
			get;
		}

		float RelationshipLevel
		{
			get;
		}

		bool AlwaysShow
		{
			get;
		}

		bool IsSimOnHomeLot
		{
			get;
		}

		bool SimsAtHomeOnLot
		{
			get;
		}

		string HouseholdName
		{
			get;
		}

		string LotName
		{
			get;
		}

		string LotAddress
		{
			get;
		}

		string Hours
		{
			get;
		}

		int Cost
		{
			get;
		}

		ThumbnailKey Thumbnail
		{
			get;
		}

		string Description
		{
			get;
		}
	}
}
