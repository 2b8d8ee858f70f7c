/*
 * Supplies phone UI data per Sim and social group name. This includes the skin index, group
 * titles, the Sims to list, influence levels, celebrity level and unlock counts. It inherits the
 * broken-phone check from ISmartPhoneBaseModel.
 */
using Sims3.SimIFace;
using Sims3.UI.CAS;

namespace Sims3.UI
{
    /// <summary>
    /// Defines the smartphone model to be used.
    /// </summary>
    public interface ISmartphoneModel : ISmartPhoneBaseModel
    {
        int GetPhoneSkin(ObjectGuid simGuid);
        string GetSocialGroupTitle(string groupName, ObjectGuid simGuid);
        IMiniSimDescription[] GetSimsToShow(string groupName);
        /// <summary>
        /// Results are written into the caller's string array through ref.
        /// </summary>
        void GetStatsAndValues(string groupName, ObjectGuid simGuid,ref string[] stats);
        float GetCurrentInfluenceGroupLevel(string groupName, ObjectGuid simGuid);
        /// <summary>
        /// This is the same query as the overload above, but keyed by a ulong sim description id
        /// instead of an ObjectGuid.
        /// </summary>
        float GetCurrentInfluenceGroupLevel(string groupName, ulong simDescID);
        uint GetCelebrityLevel(ulong simDescID);
        string[] GetLocalizedActivityStringFromRandomCountAndKey(string groupName);
        /// <summary>
        /// The unlock count is returned through the ref int.
        /// </summary>
        void GetUnlockData(string groupName, ObjectGuid simGuid, ref int numUnlocks);
    }
}
