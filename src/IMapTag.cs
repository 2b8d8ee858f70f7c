/*
 * Read-only data for one tag on the map. It holds the tag type and filter, hover text, shade color
 * and relationship level. It also gives the tagged object and lot, a custom-position flag beside
 * Position, and lot, household and occupant details. Two methods let the holder pass clicks and
 * focus changes back to the tag.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI
{
	public interface IMapTag
	{
		MapTagType TagType
		{
			get;
		}

		MapTagFilterType FilterType
		{
			get;
		}

		string HoverText
		{
			get;
		}

		Color ShadeColor
		{
			get;
		}

		float RelationshipLevel
		{
			get;
		}

		ObjectGuid ObjectGuid
		{
			get;
		}

		ulong LotId
		{
			get;
		}

		bool UsesCustomPosition
		{
			get;
		}

		Vector3 Position
		{
			get;
		}

		bool AlwaysShow
		{
			get;
		}

		void ClickedOn(UIMouseEventArgs eventArgs);

		void MouseFocusChanged(bool hasFocus);

		bool IsSimInContainer
		{
			get;
		}

		bool IsSimInRabbithole
		{
			get;
		}

		List<ObjectGuid> SimsAtHomeOnLot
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

		bool ShouldShowActiveSimPlumbob
		{
			get;
		}

		bool ContainsNonActiveHouseholdSims
		{
			get;
		}

		List<ObjectGuid> SimsInside
		{
			get;
		}

		bool IsActive
		{
			get;
		}

		bool ShowHotSpotGlow
		{
			get;
		}

		bool ShowDiveLotGlow
		{
			get;
		}
	}
}
