using Sims3.SimIFace;

namespace Sims3.UI
{
    /// <summary>
    /// Defines the morden smartphonebase.
    /// </summary>
    public interface ISmartPhoneBaseModel
    {
        /// <summary>
        /// Returns whether the smart phone is broken.
        /// </summary>
        bool IsSmartPhoneBroken(ObjectGuid simGuid);
    }
}
