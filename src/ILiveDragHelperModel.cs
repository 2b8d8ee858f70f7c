/*
 * Hand-tool drag support for live mode. It checks whether an object can be picked up, placed or
 * dropped onto another object, with an external flag on some checks. It also adds, removes, sells
 * or inspects objects by ObjectGuid.
 */
using Sims3.SimIFace;

namespace Sims3.UI
{
	public interface ILiveDragHelperModel
	{
		bool HandToolCanDropOnObject(ObjectGuid objGuid);

		void HandToolDropOnObject(ObjectGuid objGuid);

		bool HandToolCanPlace(ObjectGuid objGuid, bool external);

		bool HandToolCanPickupObject(ObjectGuid objGuid, bool external);

		void AddObjectToWorld(ObjectGuid objGuid);

		void RemoveObjectFromWorld(ObjectGuid objGuid);

		bool IsObjectInInventory(ObjectGuid objGuid);

		bool PickCurrentlyOnActiveLot(ScenePickArgs args);

		void SellObject(ObjectGuid objGuid);

		bool ObjectCurrentlySlotted(ObjectGuid objGuid);

		bool ObjectIsRug(ObjectGuid objGuid);

		ObjectGuid HandToolGetObjectToAttach(ObjectGuid objGuid);
	}
}
