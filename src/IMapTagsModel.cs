/*
 * Source of the current map tags, with icon keys and lot-kind checks per tag, events for added,
 * removed and updated tags, and one event that signals a full refresh.
 */
using Sims3.SimIFace;
using System.Collections.Generic;

namespace Sims3.UI
{
	public interface IMapTagsModel
	{
		List<IMapTag> GetCurrentMapTags();

		ResourceKey GetVenueIconKey(IMapTag tag);

		ResourceKey GetRabbitHoleIconKey(IMapTag tag);

		ResourceKey[] GetAdditionalRabbitHoleIconKeys(IMapTag tag);

		bool IsBaseCamp(IMapTag tag);

		bool IsBaseCampFuture(IMapTag tag);

		bool IsDormitory(IMapTag tag);

		bool IsApartment(IMapTag tag);

		event MapTagChangedDelegate MapTagAdded;

		event MapTagChangedDelegate MapTagRemoved;

		event MapTagChangedDelegate MapTagUpdate;

		event System.EventHandler MapTagRefreshAll;

		bool IsFestivalLot(IMapTag tag);
	}
}
