namespace Sims3.UI.CAS
{
	// The tattoo sheet's remembered choices. CAS resets them when it closes
	// (CASController.SetState); the tattoo sheet (CASTattooSheet) keeps none across loads.
	public class CASTattoo
	{
		public static void ResetDefaults()
		{
		}
	}
}
