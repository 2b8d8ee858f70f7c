/*
 * Orders KnownInfo entries by ascending type value. Within the same type, Degree entries with more
 * degree icons come first, and other same-type entries compare equal.
 */
using System;
using System.Collections.Generic;

using Sims3.Gameplay.UI;
using Sims3.SimIFace;


namespace Sims3.UI.Hud
{
    internal class KnownInfoComparer : IComparer<KnownInfo>
    {
        public int Compare(KnownInfo x, KnownInfo y)
        {
            int typeX = (int)x.mType;
            int typeY = (int)y.mType;
            if (typeX == typeY)
            {
                if (x.mType == KnownInfoType.Degree)
                {
                    if (x.mDegreeIcons.Count > y.mDegreeIcons.Count)
                    {
                        return -1;
                    }
                    // Equal icon counts also return 1, so neither entry is placed ahead by count.
                    return 1;
                }
                return 0;
            }
            else
            {
                if (typeX <= typeY)
                {
                    return -1;
                }
                return 1;
            }
        }
    }
}
