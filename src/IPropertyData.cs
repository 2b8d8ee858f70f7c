using System;
using Sims3.SimIFace;
using Sims3.UI.Resort;


namespace Sims3.UI
{
    /// <summary>
    /// Represents the data for any bit of real estate.
    /// </summary>
    public interface IPropertyData
    {
        /// <summary>
        /// Identifies the world of the property.
        /// </summary>
        WorldName World { get;  }

        /// <summary>
        /// Identifies the type of the property (probably a general categorization).
        /// </summary>
        RealEstatePropertyType PropertyType { get;  }

        /// <summary>
        /// The value of the property as an original value.
        /// </summary>
        int StoredValue { get; }

        /// <summary>
        /// The current amount of cash collected for this property.
        /// </summary>
        int CurrentCollectibleFunds { get; }

        /// <summary>
        /// The total value of this property.
        /// </summary>
        int TotalValue { get; }
        /// <summary>
        /// The localized name of this property.
        /// </summary>
        string LocalizedName { get; }

        /// <summary>
        /// Identifies whether this sims owns this property outright.
        /// </summary>
        bool IsFullOwner { get; }

        /// <summary>
        /// SetName changes LocalizedName, while CollectMoney pays out CurrentCollectibleFunds.
        /// </summary>
        void SetName(string name);

        /// <summary>
        /// Give money to the rightful owners of this venue.
        /// </summary>
        void CollectMoney();
        string LocalizedCommercialLotTypeName { get; }
        /// <summary>
        /// The Guid of the venue object.
        /// </summary>
        ObjectGuid ObjectId { get; }

        /// <summary>
        /// Identifies the location of the venue by its zone ID.
        /// </summary>
        ulong LotId{ get;}

        /// <summary>
        /// Returns display text for what an upgrade requires.
        /// </summary>
        string UpgradeRequirements();

        RealEstateVenueLevels VenueLevel { get; }
        /// <summary>
        /// Holds the resort details for this property.
        /// </summary>
        IResortData ResortData { get; }
    }
}
