/*
 * Persistable online dating profile for one owner id. It holds a name, thumbnail, zodiac sign,
 * traits and age, plus favourites and body type, and only those last two groups are settable.
 */
using System;
using System.Collections.Generic;

using Sims3.SimIFace;
using Sims3.SimIFace.CAS;

namespace Sims3.UI.OnlineDating
{
    /// <summary>
    /// Body types numbered explicitly from 0 to 2.
    /// </summary>
    public enum DatingBodyTypes : int
    {
        Slim = 0,
        Athletic = 1,
        MoreToLove = 2
    }

    [Persistable]
    public interface IDatingProfile
    {
        UInt64 OwnerId { get; }
        string LocalizedName { get; } 
        ThumbnailKey ThumbKey { get; }
        Zodiac ZodiacSign { get; }
        List<ITraitEntryInfo> Traits { get; }
        FavoriteFoodType FavoriteFood { get; set; }
        FavoriteMusicType FavoriteMusic { get; set; }
        Color FavoriteColor { get; set; }
        DatingBodyTypes BodyType { get; set; }
        bool IsFemale { get; }
        bool IsVegetarian { get; }
        CASAgeGenderFlags Age { get; }
    }
}
