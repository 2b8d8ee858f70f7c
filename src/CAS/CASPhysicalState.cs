/*
 * Names the physical editing panels as implicit values from None at 0 through Hover at 30.
 * Inserting a member mid-list renumbers every later one.
 */
namespace Sims3.UI.CAS
{
	public enum CASPhysicalState
	{
		None,
		BasicsSummary,
		FacialDetailsSummary,
		HeadAndEars,
		Hair,
		Eyes,
		Eyebrows,
		Mouth,
		Nose,
		Cheeks,
		Jaw,
		Moles,
        Makeup,
        Beard,
        Tattoos,
        BodyHair,
        CCMSummary,
        Coat,
        Mane,
        Tail,
        Hooves,
        Face,
        Snout,
        Ears,
        Body,
        FaceBody,
        PlasticSurgeryBody,
        Unicorn,
        FurShape,
        BiPed,
        Hover
	}
}
