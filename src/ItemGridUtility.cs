namespace Sims3.UI
{
	/// <summary>
	/// Helper state that a screen keeps beside its ItemGrid (CustomizeBabyDNAUI); no member of it
	/// is used.
	/// </summary>
	public class ItemGridUtility
	{
	}
}
