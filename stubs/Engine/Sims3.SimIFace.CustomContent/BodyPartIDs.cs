// Stand-in for the host: body part type IDs of pet layers.
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace.CustomContent
{
	public enum BodyPartIDs : uint
	{
		BasePelt = (uint)BodyTypes.BasePeltLayer,
		// The coat painter's added layers: it numbers, copies and erases them as pelt layers.
		Mane = (uint)BodyTypes.PeltLayer
	}
}
