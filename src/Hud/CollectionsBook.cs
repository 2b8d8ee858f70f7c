/*
 * Describes collection data for the HUD. Each IBBCollectionData carries an id, texts, an icon, two
 * flag words and an untyped item list, and IBBCollectionInfo exposes these entries alongside a
 * LoadCollectionsInfo method.
 */
using Sims3.SimIFace;
using Sims3.SimIFace.Enums;
using Sims3.UI;
using System;
using System.Collections.Generic;

namespace Sims3.UI.Hud
{
    public interface IBBCollectionData
    {
        ulong CollectionId { get; }
        string CollectionName { get; }
        string CollectionDesc { get; }
        ResourceKey IconKey { get; }
        uint Flags { get; }
        uint RoomTypeFlag { get; }
        List<object> Items { get; }
    }

    public interface IBBCollectionInfo
    {
        List<IBBCollectionData> CollectionData { get; }

        void LoadCollectionsInfo();
    }

    public enum CollectionType
    {
        Metals,
        Gems,
        Rocks,
        Insects,
        Fish,
        Flora,
        Seashell,
        Nanite,
        Stats,
        /// <summary>
        /// TotalOptions equals 9, the count of the categories above it, so it can bound a loop or
        /// size an array.
        /// </summary>
        TotalOptions
    }
}
