/*
 * Assigns each UI category a number in one consecutive block, from TopLevel at 0x0372D500 through
 * Popup at 0x0372D514, one step per member.
 */
namespace Sims3.UI
{
	/// <summary>
	/// List options for onCategory registration.
	/// </summary>
	public enum UICategory
	{
		TopLevel			= 0x0372D500,
		Debug				= 0x0372D501,
		Gameplay			= 0x0372D502,
		HUD					= 0x0372D503,
		BuildBuy			= 0x0372D504,
		CAS					= 0x0372D505,
		Options				= 0x0372D506,
		Dialogs				= 0x0372D507,
		Tooltips			= 0x0372D508,
		DebugTooltips		= 0x0372D509,
		Explorer			= 0x0372D50A,
		Interactions		= 0x0372D50B,
		MapTags				= 0x0372D50C,
		NewHUD				= 0x0372D50D,
		/// <summary>
		/// The lowercase hex digits in 0x0372D50e and 0x0372D50f are the same values as 0x0372D50E
		/// and 0x0372D50F, so the run stays unbroken.
		/// </summary>
		GameEntry			= 0x0372D50e,
		Tutorial			= 0x0372D50f,
		PieMenu				= 0x0372D510,
		BorderTreatment		= 0x0372D511,
		ScreenGrabFrame		= 0x0372D512,
		GenericHelp			= 0x0372D513,
		Popup				= 0x0372D514
	}
}
