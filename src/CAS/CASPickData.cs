/*
 * Carries one pick result: the picked part, the region hit under each pick-region scheme, and the
 * raw numeric pick id.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
namespace Sims3.UI.CAS
{
	public struct CASPickData
	{
		public CASPart part;
		public CASFabricRegion partRegion;
        public FaceBlendPickRegions faceBlendRegion;
        public MakeupPickRegions makeupRegion;
        public FBDBodyPickRegions fbdBodyRegion;
        public FBDHeadPickRegions fbdHeadRegion;
        public CCMAdvancedPickRegions ccmBodyRegion;
        /// <summary>
        /// Holds the raw numeric pick id; it is 0 in a default-constructed struct.
        /// </summary>
        public int rawPickId;
	}
}
