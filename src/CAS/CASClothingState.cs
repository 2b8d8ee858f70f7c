/*
 * Names the clothing categories and views as implicit values from None at 0 through Naked at 14.
 */
namespace Sims3.UI.CAS
{
	public enum CASClothingState
	{
        None,
        Summary,
        Glasses,
        Everyday,
        Formal,
        Sleepwear,
        Swimwear,
        Exercise,
        Career,
        Bridle,
        Racing,
        Jumping,
        Transformed,
        Outerwear,
        Naked
	}
}
