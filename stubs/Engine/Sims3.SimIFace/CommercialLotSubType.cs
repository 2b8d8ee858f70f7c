// Stand-in for the host: the subtype of a community lot.
namespace Sims3.SimIFace
{
	public enum CommercialLotSubType : uint
	{
		// Zero is "no subtype" (EditTownLibraryPanel compares with (CommercialLotSubType)0u).
		kInvalid = 0,
		kBasecamp,
		kBasecampFuture,
		kSubType_Home_BaseCamp,
		kResort,
		kDormBasic,
		kDormSocial,
		kDormSports,
		kEP05_CarParkCommercial,
		kEP11_PublicPark,
		kEP12_CarPublicPark,
		kEP13_DivingLot,
		kEP19_Port,
		kExportPort
	}
}
