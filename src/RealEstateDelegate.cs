/*
 * Delegate that passes one IPropertyData item to each subscriber.
 */
namespace Sims3.UI
{
    public delegate void RealEstateDelegate(IPropertyData data);
}
