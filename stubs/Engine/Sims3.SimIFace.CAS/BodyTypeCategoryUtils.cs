// Stand-in for the host: which body slots hold accessories.
namespace Sims3.SimIFace.CAS
{
	public static class BodyTypeCategoryUtils
	{
		public static bool IsTypeAccessory(BodyTypes type)
		{
			switch (type)
			{
				case BodyTypes.Accessory:
				case BodyTypes.Hat:
				case BodyTypes.Glasses:
				case BodyTypes.Earrings:
				case BodyTypes.LeftEarRing:
				case BodyTypes.RightEarRing:
				case BodyTypes.Necklace:
				case BodyTypes.Bracelet:
				case BodyTypes.LeftRing:
				case BodyTypes.RightRing:
				case BodyTypes.WristAccessory:
				case BodyTypes.Gloves:
				case BodyTypes.Headband:
				case BodyTypes.Piercings:
				case BodyTypes.Jewelry:
				case BodyTypes.HairAccessories:
				case BodyTypes.FaceOverlay:
				case BodyTypes.Wings:
				case BodyTypes.ShoulderL:
				case BodyTypes.ShoulderLOverride:
				case BodyTypes.ShoulderR:
				case BodyTypes.ShoulderROverride:
				case BodyTypes.SaddleBags:
				case BodyTypes.RidingCrop:
					return true;
				default:
					return false;
			}
		}
	}
}
