// Stand-in for the host: a Create-a-Sim part, named by its resource key, with the slot and sims it fits.
namespace Sims3.SimIFace.CAS
{
	public struct CASPart
	{
		public ResourceKey Key;
		public BodyTypes BodyType;
		public CASAgeGenderFlags AgeGenderSpecies;
		public uint CategoryFlags;
		public eCASPeltLayerRegionFlags PeltRegion;

		public CASPart(ResourceKey key)
		{
			Key = key;
			BodyType = BodyTypes.None;
			AgeGenderSpecies = CASAgeGenderFlags.None;
			CategoryFlags = 0u;
			PeltRegion = eCASPeltLayerRegionFlags.None;
		}
	}
}
