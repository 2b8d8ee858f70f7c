using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// The RealEstateModel. This interface is a facade for the RealEstateManager, but it should provide an interface that is purely designed from the UI's
    /// perspective. 
    /// </summary>
    public interface IRealEstateModel
    {

        /// <summary>
        /// Venues are looked up by lot id, rabbitholes by object GUID.
        /// </summary>
        IPropertyData GetVenuePropertyData(ulong lotId);

        IPropertyData GetRabbitholePropertyData(ObjectGuid objectId);

        /// <summary>
        /// Selling the property raises PropertySold.
        /// </summary>
        void SellProperty(IPropertyData data);

        List<IForSalePropertyData> GetPropertiesForSale();
        
        /// <summary>
        /// Subscribe to these events to refresh the UI when ownership or venue level changes.
        /// </summary>
        event RealEstateDelegate PropertyBought;

        event RealEstateDelegate PropertySold;

        event RealEstateDelegate PropertyChangedVenueLevel;

    }
}
