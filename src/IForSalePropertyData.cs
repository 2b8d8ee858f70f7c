/*
 * A property listed for sale; Buy returns the property data that results from the purchase.
 */
namespace Sims3.UI
{
	public interface IForSalePropertyData
	{
		string Name
		{
			get;
		}

		RealEstatePropertyType PropertyType
		{
			get;
		}

		int Cost
		{
			get;
		}

		bool IsAlreadyPartialOwner
		{
			get;
		}

		IPropertyData Buy();
	}
}
