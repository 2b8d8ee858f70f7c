// Stand-in for the host: the subtype of a residential lot.
namespace Sims3.SimIFace
{
	public enum ResidentialLotSubType : uint
	{
		// Starts at 1 so that an unset subtype (0) is none of these.
		kPublicOpenHome = 1,
		kStudentHousing
	}
}
