// Stand-in for the host: why the hand tool picked an object up.
namespace Sims3.SimIFace
{
	public enum ePickupTypeHandTool
	{
		kPickup_SelectedObject,
		kPickupFromInventory,
		kPickUpTypeBuildPlace,
		kPickUpTypeBuildDestroy,
		Move,
		PutBack
	}
}
