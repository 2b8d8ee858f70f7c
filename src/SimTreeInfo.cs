/*
 * Pairs a sim description with its family tree thumb window and bottom bounds.
 */
using System;

namespace Sims3.UI
{
    class SimTreeInfo : IEquatable<SimTreeInfo>
    {
        public SimTreeInfo(CAS.IMiniSimDescription desc)
        {
            mSimDescription = desc;
            mWin = null;
            mBottomBounds = SimIFace.Rect.Empty;
        }

        /// <summary>
        /// Equal when the other object is non-null and holds the same description by ==; the window
        /// and bounds are ignored.
        /// </summary>
        public bool Equals(SimTreeInfo other)
        {
            return other != null && (mSimDescription == other.mSimDescription);
        }
        
        public CAS.IMiniSimDescription mSimDescription;        
        public FamilyTreeThumb mWin;
        public SimIFace.Rect mBottomBounds;
    }
}
