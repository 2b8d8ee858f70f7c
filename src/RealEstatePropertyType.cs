namespace Sims3.UI
{
	/// <summary>
	/// Available real estate lot types which can be displayed in the 
	/// real estate browser.
	/// </summary>
	/// <remarks>
	/// This should not be a [Flags] enumeration because the different
	/// options have different back ends so the bit flag approach does not work.
	/// </remarks>
	public enum RealEstatePropertyType
	{
		/// <summary>
		/// Values are sequential and not bit flags, so they must not be combined.
		/// </summary>
		None         = 0,
		RabbitHole   = 1,
		VacationHome = 2,
		Venue        = 3,
		PrivateLot   = 4,
		Resort       = 5
	}
}
