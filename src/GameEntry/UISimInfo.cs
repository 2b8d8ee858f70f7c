/*
 * Holds a display snapshot of one sim for game-entry UI: a thumbnail key, first and last name,
 * combined age, gender and species flags, and pregnancy. Either constructor fills the same fields,
 * from a live sim description or from a content id plus outfit index, and the properties read them
 * back.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.CAS;
using Sims3.UI.CAS;

namespace Sims3.UI.GameEntry
{
    public class UISimInfo
    {
        const uint kSimOutfitResourceType = 0x025ED6F4;

        ThumbnailKey mThumbnailKey;
        string mFirstName; 
        string mLastName;
        /// <summary>
        /// Both constructors overwrite this value.
        /// </summary>
        CASAgeGenderFlags mAgeGenderFlags = CASAgeGenderFlags.Adult | CASAgeGenderFlags.Female;
        bool mIsPregnant;

        public UISimInfo(ISimDescription simDesc)
        {
            SimOutfit outfit = simDesc.GetOutfit(OutfitCategories.Everyday, 0);
            // If the sim has no everyday outfit at index 0, the thumbnail key keeps its default
            // value.
            if (outfit != null)
            {
                mThumbnailKey = new ThumbnailKey(outfit, 0, ThumbnailSize.Custom, ThumbnailCamera.Default);
            }
            mFirstName = simDesc.FirstName;
            mLastName = simDesc.LastName;
            // The three enums are OR-ed into one flag set so that Age and Species can later be
            // recovered with masks.
            mAgeGenderFlags = simDesc.Age | simDesc.Gender | simDesc.Species;
            mIsPregnant = simDesc.IsPregnant;
        }

        public UISimInfo(ulong contentId, int index, string firstName, string lastName, CASAgeGenderFlags ageGenderFlags, bool isPregnant)
        {
            // The outfit index becomes the instance part of the key; a negative index wraps to a
            // large value on the uint cast.
            ResourceKey outfit = new ResourceKey(contentId, kSimOutfitResourceType, (uint)index);
            mThumbnailKey = new ThumbnailKey(outfit, ThumbnailSize.Custom);
            mFirstName = firstName;
            mLastName = lastName;
            mAgeGenderFlags = ageGenderFlags;
            mIsPregnant = isPregnant;
        }

        public ThumbnailKey ThumbnailKey { get { return mThumbnailKey; } }
        /// <summary>
        /// A null name concatenates as empty, so "Ann" with a null last name gives "Ann ".
        /// </summary>
        public string SimName { get { return mFirstName + " " + mLastName; } }
        public CASAgeGenderFlags Age { get { return mAgeGenderFlags & CASAgeGenderFlags.AgeMask; } }
        public CASAgeGenderFlags Species { get { return mAgeGenderFlags & CASAgeGenderFlags.SpeciesMask; } }
        public bool IsPregnant { get { return mIsPregnant; } }
    }
}
