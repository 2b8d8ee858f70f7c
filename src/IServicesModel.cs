using System.Collections.Generic;
using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// Defines the interface for the Services model.
    /// </summary>
    public interface IServicesModel
    {
        /// <summary>
        /// Call before MakeServiceRequest; MakeServiceRequest reports whether the request
        /// succeeded.
        /// </summary>
        bool CanRequestServiceFromPhone(ServiceInfo serviceInfo);
        bool MakeServiceRequest(ServiceInfo serviceInfo);
        int GetTotalFunds();
        bool DoesSimHaveFuturePhone(ObjectGuid simGuid);
        List<ServiceInfo> GetServices();
    }
}
