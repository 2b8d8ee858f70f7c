using System;
using Sims3.UI.Controller;
using Sims3.SimIFace;

namespace Sims3.UI.Hud
{
    /// <summary>
    /// One row of the relationships panel: the other sim, the relationship value and the labels
    /// drawn for it.
    /// </summary>
    public interface IRelationship
    {
        string SimName { get; }
        UInt64 SimDescID { get; }
        ObjectGuid SimGuid { get; }
        /// <summary>
        /// The Value of the relationship
        /// </summary>
        float Value { get; }
        /// <summary>
        /// The change in value since the last update.
        /// </summary>
        float LastChange { get; }
        /// <summary>
        /// Generalized relationship entry: potential types are for example Acquaintance, Single Parent/Well Liked, In Love, Is married to
        /// </summary>
        string Entry { get; }
        /// <summary>
        /// Short Term Context formatted entry, it indicates the current reason for the given love change.
        /// </summary>
        string STCEntry { get; }
        /// <summary>
        /// Determines whether this is a pet-sim relationship. Not the same as IsPetToPetRelationship.
        /// </summary>    
        bool IsPetRelationship { get; }
        /// <summary>
        /// Determines whether this is a pet-to-pet relationship. Not the same as IsPetRelationship.
        /// </summary>
        bool IsPetToPetRelationship { get; }
        /// <summary>
        /// Enum value of the long-term relationship; CurrentLTRNameLocalized gives the text for
        /// display.
        /// </summary>
        LongTermRelationshipTypes CurrentLTRName { get; }

        string CurrentLTRNameLocalized { get; }
        string FamilialString { get; }

        /// <summary>
        /// A single RelationshipCategory value, while the enum itself is laid out as bit flags.
        /// </summary>
        RelationshipCategory Type { get; }

        /// <summary>
        /// If this relationship was added thanks to have a co-worker relationship,
        /// then "My Boss/My Employee" or "My Coworker" text would be returned, otherwise -- null. 
        /// </summary>
        string CoworkerTitle { get; }

        /// <summary>
        /// Determines whether we draw this as free to create or disabled
        /// </summary>
        bool DisabledLook { get; }

        /// <summary>
        /// Return whether or not the Sims are roommates.
        /// </summary>
        bool AreRoommates { get; }
    }
}
