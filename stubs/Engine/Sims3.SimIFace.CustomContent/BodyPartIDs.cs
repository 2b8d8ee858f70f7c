// Stand-in for the host: body part type IDs of pet layers.
using Sims3.SimIFace.CAS;

namespace Sims3.SimIFace.CustomContent
{
	public enum BodyPartIDs : uint
	{
		BasePelt = (uint)BodyTypes.BasePeltLayer,
		// CAPColoringTMH uses (BodyTypes)50 for the mane.
		Mane = 50
	}
}
