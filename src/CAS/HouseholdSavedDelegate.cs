/*
 * Delegate that passes the name of the household that was saved.
 */
namespace Sims3.UI.CAS
{
    public delegate void HouseholdSavedDelegate(string householdName);
}
